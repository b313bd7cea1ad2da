/*
 * Adapter for the Chartboost binding that serves full-screen interstitials and "more apps" pages.
 * The first Update call caches the more-apps page once. The two-argument Init chooses the app id
 * and signature by store, forcing the iOS keys on iPhone. Because it takes an extra store
 * argument, it is a separate overload from AdProvider.Init and must be called directly.
 */
using UnityEngine;
using System;

namespace Priralin
{
	public class AdProvider_Chartboost : AdProvider
	{
		private bool hasCachedMoreApps;
		
		public override string Identifier() { return "chartboost"; }
		
		public override void Update()
		{
			// The flag is set after the first call, so caching happens only once per instance, on
			// its first tick.
			if (!hasCachedMoreApps)
			{
				CacheMoreApps();
				hasCachedMoreApps = true;
			}
		}
		
		private DateTime lastDisplayedFullScreen = DateTime.MinValue;
	
		/// <summary>
		/// Before any full-screen show, lastDisplayedFullScreen is DateTime.MinValue, so this
		/// yields a very large number of minutes.
		/// </summary>
		public double minutesSinceDisplayedFullScreen { get { return DateTime.Now.Subtract(lastDisplayedFullScreen).TotalMinutes; } }
	
		public void Init(ConfigFileContents config, AppStore appStore)
		{
			string appId = null;
			string appSignature = null;
			
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iPhone, the store passed in is ignored.
				appStore =AppStore.iTunes;
			}
			
			switch (appStore)
			{
			case AppStore.iTunes:
				 appId = config.GetString("chartboost_ios_id");
			    appSignature = config.GetString("chartboost_ios_signature");
				break;
			case AppStore.GooglePlay:
				 appId = config.GetString("chartboost_googleplay_id");
				appSignature = config.GetString("chartboost_googleplay_signature");
				break;
			case AppStore.Amazon:
				appId = config.GetString("chartboost_amazon_id");
				appSignature = config.GetString("chartboost_amazon_signature");
				break;
			// In this case appId and appSignature stay null, and they are still passed to init
			// below.
			default:
				Debug.LogError("Invalid appStore");
				break;
			}
			
			Chartboost.CBBinding.init(appId, appSignature);
		}
		
		public override void ShowFullScreen(string location)
		{
			Chartboost.CBBinding.showInterstitial(location);
			Middleware.Log("ChartBoost.ShowAdvert(\"" + location + "\")");
			lastDisplayedFullScreen = DateTime.Now;
		}
		
		public override void CacheMoreApps()
		{
			Chartboost.CBBinding.cacheMoreApps();
			Debug.Log("ChartBoost.CacheMoreApps()");
		}
	
		public override void ShowMoreApps()
		{
			Chartboost.CBBinding.showMoreApps();
			Debug.Log("ChartBoost.ShowMoreApps()");
		}
		
		public override bool HasCapability(Capability c)
		{
			// Banner is not supported, so SelectProvider never picks this provider for banners.
			if (c == Capability.FullScreenAd) { return true; }
			else if (c == Capability.MoreApps) { return true; }
			
			return false;
		}
    }
}
