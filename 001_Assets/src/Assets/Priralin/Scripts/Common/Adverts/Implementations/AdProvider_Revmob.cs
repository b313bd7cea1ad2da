/*
 * Adapter for RevMob that serves only full-screen ads. Init builds a platform-to-app-id map and
 * starts the SDK. The Android entry comes from the Amazon or Google Play key, depending on the
 * store. The session is static and shared by all instances.
 */
using UnityEngine;

using System.Collections.Generic;

namespace Priralin
{
    class AdProvider_Revmob : AdProvider
    {
        private static RevMob revmob = null;
        
	    public override string Identifier() { return "revmob"; }
	    
        static Dictionary<string, string> appIds;
        
	    public override void Init(ConfigFileContents advertConfig)
	    {
		    appIds = new Dictionary<string, string>();
		    if (Middleware.GetAppStore() == AppStore.Amazon)
			{
				appIds["Android"] = advertConfig.GetString("revmob_amazon");
			}
			else
			{
				appIds["Android"] = advertConfig.GetString("revmob_googleplay");
			}
		appIds["IOS"] = advertConfig.GetString("revmob_ios");

        revmob = RevMob.Start(appIds);
	    }

		public override void ShowFullScreen(string location)
		{
			// Until Init has started a session, nothing is shown.
			if (revmob != null)
			{
				revmob.ShowFullscreen();
			}
		}
	    
	    public override bool HasCapability(Capability c) { if (c == Capability.FullScreenAd) { return true; } return false; }
    }
}
