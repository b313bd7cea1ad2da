/*
 * Static front end that picks an ad network for each request by weighted random choice and
 * forwards the show call to it. Init reconfigures and initialises each provider with the local
 * config, then starts downloading a remote ad config. Update polls that download and applies the
 * result to every provider. It also hides any banner once ads are disabled, and ticks each
 * provider. Only one banner is tracked at a time, through currentBanner. Init must run first,
 * because FetchConfigFromServer reads its URL and app id from the stored config.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public class Adverts
{
	private static List<AdProvider> providers = new List<AdProvider>();
	private static MWWW www = null;
	public static bool disableAds = false;
	private static AdProvider currentBanner = null;
	private static ConfigFileContents config;

	static Adverts()
	{
		// Initialize all the providers and add them to the list
		providers.Add(new AdProvider_Revmob());
		providers.Add(new AdProvider_Chartboost());
		providers.Add(new AdProvider_Priralin());
	}


	/// <summary>
	/// Choose one of the providers who supports the advertising type Capability
	/// and has a random number in that weight.
	/// 
	/// The higher the weight of a provider the more likely that it'll be chosen.
	/// 
	/// Returns null if no suitable provider is found.
	/// </summary>
	private static AdProvider SelectProvider(AdProvider.Capability c, float minimumWeight = -1)
	{
		List<AdProvider> possibleProviders = new List<AdProvider>();
		float totalWeight = 0;
		
		foreach (AdProvider provider in providers)
		{
			if(disableAds)
			{
				// While ads are disabled, only providers that display when disabled get through.
				// MoreApps requests skip this filter for every provider.
				if(!provider.DisplaysWhenDisabled() && c != AdProvider.Capability.MoreApps)
				{
					continue;
				}
			}
			
			// Doesn't support the ad's type
			if (provider.HasCapability(c) == false) { continue; }

			// Doesn't support the current AppStore
			if (provider.SupportsStore(Middleware.GetAppStore()) == false) { continue; }
			
			// Weight is too low
			if (provider.GetWeight() <= minimumWeight && c != AdProvider.Capability.MoreApps) { continue; }
			
			// CanDisplay is the provider's own runtime check. Only providers that pass it add
			// their weight to totalWeight.
			if(provider.CanDisplay(c))
			{
				totalWeight += provider.GetWeight();
				possibleProviders.Add(provider);
			}
		}
		
		AdProvider[] possible = possibleProviders.ToArray();
		if (possible.Length == 0) { return null; }
		
		// Worked example: weights 2 and 3 give a total of 5, and a draw of 0.7 gives 3.5. The
		// first check, 2 >= 3.5, fails, which leaves 1.5. The second check, 3 >= 1.5, succeeds and
		// returns that provider, so each provider's chance is proportional to its weight.
		float cumulative = UnityEngine.Random.value * totalWeight;
		for (int i = 0; i < possible.Length; ++i)
		{
			float providerWeight = possible[i].GetWeight();
			if (providerWeight >= cumulative)
			{
				return possible[i];
			}
			cumulative -= providerWeight;
		}
		
		return null;
	}
	
	public static void ShowMoreApps()
	{
		AdProvider provider = SelectProvider(AdProvider.Capability.MoreApps);
		
		if (provider != null)
		{
			Debug.Log("Displaying " + provider.Identifier() + " more apps");
			provider.ShowMoreApps();
		}
		else
		{
			Debug.LogWarning("Couldn't find a provider with MoreApps capability");
		}
	}
	
    public static void Init(ConfigFileContents config)
    {
		// Kept so FetchConfigFromServer can look up the ad server URL and app id.
		Adverts.config = config;
		
		foreach (AdProvider provider in providers)
		{
			// Reconfigure runs before Init, so the weights from the local config are set before
			// the provider starts.
			provider.Reconfigure(config);
			provider.Init(config);
		}
		
		FetchConfigFromServer();
    }

	public static void ShowFullscreen(string location = null)
	{
		if (disableAds)
		{
			Debug.Log("Ads are disabled.");
			return;
		}

		if (location == null)
		{
			location = "default";
		}
		
		// A minimum weight of 0 excludes providers whose weight is zero or below, so a provider
		// needs a positive adweight_ entry to be chosen here.
		AdProvider provider = SelectProvider(AdProvider.Capability.FullScreenAd, 0f);
		if (provider != null)
		{
			Debug.Log("Displaying " + provider.Identifier() + " full screen");
			provider.ShowFullScreen(location);
		}
		else
		{
			Debug.LogWarning("No ad provider selected. Can't display full screen ad.");
		}
	}
	
	public static void ShowBanner(AdProvider.BannerPosition p)
	{
		if (disableAds) { return; }
		// A second request is ignored while a banner is showing. HideBanner must clear
		// currentBanner before another provider can be picked.
		if (currentBanner != null) { return; }
		
		AdProvider provider = SelectProvider(AdProvider.Capability.Banner, 0f);
		
		if (provider != null)
		{
			Debug.Log("Displaying " + provider.Identifier() + " banner");
			provider.ShowBanner(p);
			currentBanner = provider;
		}
		else
		{
			Debug.LogError("Unhandled provider.");
		}
	}

	public static void HideBanner()
	{
		if (currentBanner != null)
		{
			currentBanner.HideBanner();
			currentBanner = null;
		}
	}

	public static void FetchConfigFromServer()
	{
		string key = "mw_adsconfig_url_ios";
		// Android uses the Amazon or Play key depending on the store. Every other platform,
		// including the editor, uses the iOS key.
		if (Application.platform == RuntimePlatform.Android)
		{
			if(Middleware.GetAppStore() == AppStore.Amazon)
			{
				key = "mw_adsconfig_url_amazon";
			}
			else
			{
				key = "mw_adsconfig_url_play";
			}
		}
		
		if (config != null && config.ContainsKey(key))
		{
			string appId = "DEFAULT";
			if(config.ContainsKey("mw_appid"))
			{
				appId = config.GetString("mw_appid");
			}
			
			// The random value is sent as the r parameter, so each request URL is different.
			string random = UnityEngine.Random.value.ToString();
			www = new MWWW(config.GetString(key) + "?appid=" + appId + "&r=" + random);
		}
		else
		{
			Debug.LogError("Failed retrieving ad server URL");
		}
	}

	public static void Update()
	{
		if (www != null)
		{
			if (www.isDone)
			{
				if (www.error == null)
				{
					// The remote result is applied only through Reconfigure. That changes the
					// weights, and the config held by providers that keep one; Init is not run
					// again.
					Priralin.ConfigFileContents remoteConfig = ConfigFileParser.ParseString(www.text);
					if (remoteConfig != null)
					{
						foreach (AdProvider provider in providers)
						{
							provider.Reconfigure(remoteConfig);
						}
					}
				}
				else
				{
					Debug.LogWarning(www.error);
				}
				
				// Cleared after either success or error, so a result is handled once and the
				// download is not retried.
				www = null;
			}
		}
		
		if (currentBanner != null && disableAds == true)
		{
			HideBanner();
		}
		
		foreach (AdProvider provider in providers)
		{
			provider.Update();
		}
	}
	
	public static void Shutdown()
	{
		foreach (AdProvider provider in providers)
		{
			provider.Shutdown();
		}
	}
}
