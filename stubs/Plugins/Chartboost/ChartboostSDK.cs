// Stand-in for the Chartboost Unity SDK 5.x (namespace ChartboostSDK): the ad network has no ad to give. No rewarded
// video is ever available, and a request to show one is dismissed at once through didDismissRewardedVideo.
using System;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation( "Default" );

        private readonly string name;

        private CBLocation( string name )
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class Chartboost
    {
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;

        static bool cacheReported;

        public static void cacheRewardedVideo( CBLocation location )
        {
            if( cacheReported )
            {
                return;
            }
            cacheReported = true;
            Console.WriteLine( "Chartboost: no rewarded video to cache at " + location );
        }

        public static bool hasRewardedVideo( CBLocation location )
        {
            return false;
        }

        public static void showRewardedVideo( CBLocation location )
        {
            Console.WriteLine( "Chartboost: no rewarded video to show at " + location );
            if( didDismissRewardedVideo != null )
            {
                didDismissRewardedVideo( location );
            }
        }

        public static void showMoreApps( CBLocation location )
        {
            Console.WriteLine( "Chartboost: no more-apps page to show at " + location );
        }
    }
}
