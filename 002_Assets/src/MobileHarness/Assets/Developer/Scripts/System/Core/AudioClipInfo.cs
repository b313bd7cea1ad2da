using System;
using UnityEngine;

/// <summary>
/// A sound to play a while after its clip started (AudioClipInfo.startSoundAt).
/// </summary>
public class StartSoundAt
{
    public double time;
    public string audioClipId;
}

/// <summary>
/// One clip of the audio config (Audio/AudioConfig): what to load and the rules for playing it.
/// </summary>
public class AudioClipInfo
{
    public string id;
    public string groupId;
    public string resourcePath;
    public string[] variations;     // optional resource paths picked at random instead of resourcePath
    public double volume = 1;
    public bool loop;
    public bool onlyIfNotPlaying;
    public bool forcePlay;
    public int maxInstances;        // 0: no limit
    public bool replaceOldestInstance;
    public double replaceOldestInstanceMinAge;
    public double fadeInTime;
    public double fadeOutGroup = -1;    // < 0: the rest of the group plays on
    public double allowReplayDelay;
    public string[] killSoundIds;
    public string[] checkSoundIds;
    public StartSoundAt startSoundAt;

    public DateTime lastPlayed;     // set when it plays

    public float GetVolume()
    {
        return (float)volume;
    }

    public string SelectClipFromVariations()
    {
        if (variations == null || variations.Length == 0)
        {
            return resourcePath;
        }
        return variations[UnityEngine.Random.Range(0, variations.Length)];
    }
}
