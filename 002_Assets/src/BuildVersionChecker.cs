/*
 * Checks once whether a development build is current. Init runs only when the local build number
 * is positive, and picks the Android or iOS entries from the config. Update must be called
 * repeatedly; it waits for the download and, if the build numbers differ, offers to open the
 * latest-build URL.
 */
using UnityEngine;

public static class BuildVersionChecker
{
    /// <summary>
    /// Non-null only while the download is pending; Update clears it after handling, so each Init
    /// gives one check.
    /// </summary>
    static WWW www = null;
    static string latestBuildURL;

    public static void Init(Priralin.ConfigFileContents contents)
    {
        if (Priralin.BuildInfo.localVersion > 0)
        {
            string url = null;
            // Every platform other than Android uses the iOS keys.
            if (Application.platform == RuntimePlatform.Android)
            {
                url = contents.GetString("buildinfo_url_android");
                latestBuildURL = contents.GetString("buildinfo_latest_build_android");
            }
            else
            {
                url = contents.GetString("buildinfo_url_ios");
                latestBuildURL = contents.GetString("buildinfo_latest_build_ios");
            }

            // A missing or empty URL leaves www null, so Update does nothing.
            if (url != null && url.Length > 0)
            {
                www = new WWW(url);
            }
        }
    }

    public static void Update()
    {
        if (www != null && www.isDone)
        {
            if (www.error != null)
            {
                DEDebug.LogError("Unable to retrieve contents from URL: " + www.url + " error=" + www.error);
            }
            else if (www.error == null && www.text != null && www.text.Contains("="))
            {
                // The number is the text between the first '=' and the next ';'. For "v=57;x" the
                // split gives "57;x", then "57".
                string data = www.text.Split('=')[1].Split(';')[0];

                int buildVersion;
                if (int.TryParse(data, out buildVersion))
                {
                    // Any difference, newer or older, shows the prompt, and both popup callbacks
                    // open latestBuildURL.
                    if (Priralin.BuildInfo.localVersion > 0 && buildVersion != Priralin.BuildInfo.localVersion)
                    {
                        PopupWindows.DisplayConfirmPopUp("Good news!", "You are running development build R" + Priralin.BuildInfo.localVersion + " while the latest available version is R" + buildVersion + ". Let's update to the latest version!", delegate
                        {
                            Application.OpenURL(latestBuildURL);
                        }, 60, 60, "okay_exclamation", delegate{
                            Application.OpenURL(latestBuildURL);
                        });
                    }
                    else
                    {
                        Debug.Log("Build is up to date!");
                    }
                }
            }

            www = null;
        }
    }
}
