// Stand-in for the RevMob Unity SDK: the ad network starts with the app ids it is given but has no ad to give, so a
// fullscreen request shows nothing.
using System;
using System.Collections.Generic;

public class RevMob
{
    private readonly Dictionary<string, string> appIds;

    private RevMob( Dictionary<string, string> appIds )
    {
        this.appIds = appIds;
    }

    public static RevMob Start( Dictionary<string, string> appIds )
    {
        return new RevMob( appIds );
    }

    public void ShowFullscreen()
    {
        Console.WriteLine( "RevMob: no fullscreen ad to show for apps " + string.Join( ",", appIds.Values ) );
    }
}
