/*
 * Acts as a static front end for sound playback built from an AudioConfig. Init creates a host
 * GameObject and one AudioChannelGroup per configured group, and keeps the clip table. Play looks
 * a clip id up in that table, finds the group named by the clip's groupId and hands playback to
 * it, returning the group's handler or -1. Stop, GetChannelByHandler and the other lookups search
 * the groups in list order. Playback is gated by both the enabled flag and the audioEnabled
 * preference.
 */
using UnityEngine;

using System.Collections.Generic;

public static class AudioManager
{
    public static Vector2 currentCameraPosition = Vector2.zero;
    public static float currentCameraZoom = 0;

    static GameObject gameObject = null;
    static List<AudioChannelGroup> channelGroups = null;
    static AudioClipInfo[] audioClips = null;
    static Texture2D texture = null;

    public static int audioClipCount
    {
        get
        {
            return (audioClips!=null)?audioClips.Length:0;
        }
    }

    public static AudioClipInfo GetAudioClip(int index)
    {
        // Returns null for an index past the end, or before Init has loaded any clips.
        if (audioClips!=null && audioClips.Length > index)
        {
            return audioClips[index];
        }

        return null;
    }

    public static bool enabled = true;

    public static void Update(Vector2 camPos, float zoomPercentage)
    {
        currentCameraPosition = camPos;
        currentCameraZoom = zoomPercentage;

        if (enabled)
        {
            for (int i = 0; (channelGroups != null) && i < channelGroups.Count; i++)
            {
                channelGroups[i].Update();
            }
        }
    }

    public static void Init(string configFileName)
    {
        // The host object is created before the config loads, so it exists even when loading fails
        // and channelGroups stays null.
        gameObject = new GameObject("AudioManager");

        AudioConfig config = AudioConfig.Create(configFileName);

        if (config == null)
        {
            return;
        }

        channelGroups = new List<AudioChannelGroup>();

        for (int i = 0; i < config.channelGroups.Length; i++)
        {
            AudioChannelGroup channelGroup = AudioChannelGroup.Create(config.channelGroups[i], gameObject);

            // Groups whose Create returns null are skipped, so channelGroups can be shorter than
            // the config's list.
            if (channelGroup != null)
            {
                channelGroups.Add(channelGroup);
            }
        }

        audioClips = config.audioClips;

        if (audioClips == null)
        {
            Debug.LogError("No audio clips found in config file " + configFileName);
        }
    }

    public static AudioClipInfo FindInfo(string audioClipId)
    {
        // Linear search that returns the first clip with a matching id; when ids are duplicated,
        // later entries are never found.
        for (int i = 0; (audioClips != null) && i < (audioClips != null ? audioClips.Length : 0); i++)
        {
            if (audioClips[i].id == audioClipId)
            {
                return audioClips[i];
            }
        }

        return null;
    }

    public static AudioChannelGroup FindGroup(string groupId)
    {
        for (int i = 0; i < channelGroups.Count; i++)
        {
            if (channelGroups[i].id == groupId)
            {
                return channelGroups[i];
            }
        }

        return null;
    }

    public static AudioChannel IsClipPlaying(string audioClipId)
    {
        AudioChannel res = null;
        for (int i = 0; i < channelGroups.Count; i++)
        {
            res = channelGroups[i].IsClipPlaying(audioClipId);
            if (res != null)
                break;
        }

        return res;
    }

    public static int Play(string audioClipId)
    {
        return Play(audioClipId, (AudioPositionalFunc)null);
    }

    /// <summary>
    /// A null object plays the clip without a position function.
    /// </summary>
    public static int Play(string audioClipId, DEObject o)
    {
        //Note: Do not refactor to just use o.position2D, it will cause an ExecutionEngine Error.							
        return Play(audioClipId, o != null ? (AudioPositionalFunc)delegate { return o.position2D; } : null);
    }

    /// <summary>
    /// The delegate captures p, so the sound keeps that fixed position.
    /// </summary>
    public static int Play(string audioClipId, Vector2 p)
    {
        return Play(audioClipId, (AudioPositionalFunc)delegate { return p; });
    }

    /// <summary>
    /// Returns -1 when audio is off or when the clip or its group is missing; otherwise returns the
    /// handler from the group's Play, which Stop and GetChannelByHandler accept.
    /// </summary>
    public static int Play(string audioClipId, AudioPositionalFunc positionalFunc)
    {
        if (!audioEnabled || !enabled)
        {
            return -1;
        }

        AudioClipInfo info = FindInfo(audioClipId);

        if (info == null)
        {
            Debug.LogError("AudioClipInfo not found: "+audioClipId);
            return -1;
        }

        AudioChannelGroup group = FindGroup(info.groupId);

        if (group == null)
        {
            Debug.LogError("AudioGroup not found: "+info.groupId);
            return -1;
        }

        return group.Play(info, positionalFunc);
    }

    /// <summary>
    /// Stops in the first group that reports owning the handler and returns whether any group did.
    /// </summary>
    public static bool Stop(int handler)
    {
        for (int i = 0; (channelGroups != null) && i < channelGroups.Count; i++)
        {
            if (channelGroups[i].Stop(handler))
            {
                return true;
            }
        }

        return false;
    }

    public static AudioChannel FindFirstChannelPlaying(string audioId)
    {
        for (int i = 0; (channelGroups != null) && i < channelGroups.Count; i++)
        {
            AudioChannel c = channelGroups[i].FindFirstChannelPlaying(audioId);

            if (c != null)
            {
                return c;
            }
        }

        return null;
    }

    /// <summary>
    /// Does nothing while enabled is false.
    /// </summary>
    public static void StopAll()
    {
        if (enabled)
        {
            for (int i = 0; (channelGroups != null) && i < channelGroups.Count; i++)
            {
                channelGroups[i].StopAll();
            }
        }
    }

    public static AudioChannel GetChannelByHandler(int handler)
    {
        for (int i = 0; i < channelGroups.Count; i++)
        {
            AudioChannel channel = channelGroups[i].GetChannelByHandler(handler);

            if (channel != null)
            {
                return channel;
            }
        }

        return null;
    }

    /// <summary>
    /// Shown only while the __AudioDebug preference is 1; it covers the right half of the screen
    /// with one state line per group.
    /// </summary>
    public static void OnGuiDebug()
    {
        if (PlayerPrefs.GetInt("__AudioDebug") == 1)
        {
            string text = "Audio System Info\n\n";

            for (int i = 0; (channelGroups != null) && i < channelGroups.Count; i++)
            {
                text += channelGroups[i].GetStateString() + "\n";
            }

            Rect pos = new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height);

            DrawQuad(pos, new Color(0, 0, 0, 0.5f));

            // The text is drawn black at a 3-pixel offset and then white at 2 pixels, which leaves
            // a one-pixel dark shadow under the white text.
            pos.x += 3;
            pos.y += 3;

            GUI.color = Color.black;
            GUI.Label(pos, text);

            pos.x--;
            pos.y--;

            GUI.color = Color.white;
            GUI.Label(pos, text);
        }
    }

    /// <summary>
    /// Reuses one 1x1 texture, recolours it on each call and installs it as the shared box skin
    /// background, so later GUI.Box calls with that skin draw with it too.
    /// </summary>
    static void DrawQuad(Rect position, Color color)
    {
        if (texture == null)
        {
            texture = new Texture2D(1, 1);
        }
        texture.SetPixel(0, 0, color);
        texture.Apply();
        GUI.skin.box.normal.background = texture;
        GUI.Box(position, GUIContent.none);
    }

    public static void DebugMenuAudioDebugging(out string text, bool pressed, ref string outText)
    {
        text = "Audio Debug " + (PlayerPrefs.GetInt("__AudioDebug") == 1 ? "ON" : "OFF");

        if (pressed)
        {
            // Flips the stored flag between 0 and 1; the label was built before the flip, so the
            // new value shows on the next pass.
            PlayerPrefs.SetInt("__AudioDebug", PlayerPrefs.GetInt("__AudioDebug", 0) == 1 ? 0 : 1);
        }
    }

    public static void DebugMenuAudioEnabled(out string text, bool pressed, ref string outText)
    {
        string id = "__AudioEnabled";
        text = "Audio " + (PlayerPrefs.GetInt(id, 1) == 1 ? "ON" : "OFF");

        if (pressed)
        {
            PlayerPrefs.SetInt(id, PlayerPrefs.GetInt(id, 1) == 1 ? 0 : 1);
        }

        // Runs on every call, so while the preference is off, all channels are stopped each time
        // the menu redraws.
        if (!audioEnabled)
        {
            AudioManager.StopAll();
        }
    }

    /// <summary>
    /// Read from PlayerPrefs on each access, and defaults to on when the key has never been set.
    /// </summary>
    public static bool audioEnabled
    {
        get
        {
            return PlayerPrefs.GetInt("__AudioEnabled", 1) == 1;
        }
    }

    public delegate Vector2 AudioPositionalFunc();
}
