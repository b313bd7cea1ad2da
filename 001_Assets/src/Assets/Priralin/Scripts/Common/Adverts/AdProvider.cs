/*
 * Base class for an ad network used by the Adverts class. Subclasses give an identifier and the ad
 * kinds they can serve, and override only the show, hide and cache hooks they support; the other
 * hooks do nothing. Each provider keeps a selection weight, which Reconfigure reads from the
 * config.
 */
using UnityEngine;


namespace Priralin
{
	public abstract class AdProvider
	{
		private float weight;
		
		public enum Capability
		{
			FullScreenAd,
			MoreApps,
			Banner
		}
		
		public enum BannerPosition
		{
			Top,
			Middle,
			Bottom
		}
	
		public abstract string Identifier();
		
		public abstract bool HasCapability(Capability capability);
	
		public virtual void Init(ConfigFileContents advertConfig) {}

		public virtual bool SupportsStore(AppStore store) { return true; }

		public virtual void ShowFullScreen(string location) {}
		
		public virtual void CacheMoreApps() {}
		public virtual void ShowMoreApps() {}

		public virtual void ShowBanner(BannerPosition position) {}
		public virtual void HideBanner() {}

		public virtual void Update() {}

		public virtual void Shutdown() {}

		public virtual bool CanDisplay(Capability c) { return HasCapability(c); }
	
		public virtual bool DisplaysWhenDisabled() { return false; }
	
		public virtual void Reconfigure(ConfigFileContents advertConfig)
		{
			// For example, the identifier "revmob" reads "adweight_revmob". When the key is
			// absent, the weight is left as it was, which is 0 for a new instance.
			var key = "adweight_" + Identifier();
			if (advertConfig.ContainsKey(key))
			{
				weight = advertConfig.GetFloat(key, 0f);
				Debug.Log("New " + Identifier() + " weight = " + weight);
			}
		}
		
		public float GetWeight() { return weight; }
	}
}
