// Stand-in for the Chartboost Unity plugin 3.x (namespace Chartboost, class CBBinding): the ad network has no ad to
// give, so an interstitial or more-apps request shows nothing.
using System;

namespace Chartboost
{
    public static class CBBinding
    {
        private static string appId;

        public static void init( string appId, string appSignature )
        {
            CBBinding.appId = appId;
            Console.WriteLine( "Chartboost: started for app " + appId );
        }

        public static void showInterstitial( string location )
        {
            Console.WriteLine( "Chartboost: no interstitial to show at " + location + " for app " + appId );
        }

        public static void cacheMoreApps()
        {
            Console.WriteLine( "Chartboost: no more-apps page to cache for app " + appId );
        }

        public static void showMoreApps()
        {
            Console.WriteLine( "Chartboost: no more-apps page to show for app " + appId );
        }
    }
}
