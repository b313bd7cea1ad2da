/*
 * Owns a fixed pool of AudioChannel slots built from a ChannelGroupConfig and decides whether and
 * where each play request runs. Play applies a chain of gates before handing the request to a
 * channel: already playing, missing 3D position, group disabled, replay delay, kill and check
 * lists, free channel, clip load and instance limit. The channel returns a handler that Stop and
 * GetChannelByHandler use later. The group also computes the camera-distance 3D multiplier its
 * channels use for volume and filtering, and its Update drives every channel's per-frame work.
 */
using System;
using UnityEngine;

public class AudioChannelGroup {    
  AudioChannel[] channels;
  int lastChannelIndex = 0;
  public ChannelGroupConfig config;
  /// <summary>
  /// Built lazily from the config id; the PlayerPrefs value stored under it persists the enabled
  /// flag.
  /// </summary>
  string _playerPrefKey = null;

  /// <summary>
  /// Negative values mean not yet computed; the squared radius and cutoff are cached on first use,
  /// so later config changes are not picked up.
  /// </summary>
  float _threeDRadiusSq = -1f;
  float _threeDCutoffSq = -1f;

  AudioChannelGroup (ChannelGroupConfig config, GameObject gameObject) {
    this.config = config;
    channels = new AudioChannel[ config.channelCount ];
    for (int i = 0; i < config.channelCount; ++i) {
      channels[i] = AudioChannel.Create(gameObject, this, i);
    }
  }

  string playerPrefKey {
    get {
      if (_playerPrefKey == null) {
        _playerPrefKey = "audio_audiogroup_enabled" + config.id;
      }
      return _playerPrefKey;
    }
  }

  public float threeDRadiusSq {
    get {
      if (_threeDRadiusSq >= 0f) {
        return _threeDRadiusSq;
      }
      _threeDRadiusSq = (float)(config.threeDRadius * config.threeDRadius);
      return _threeDRadiusSq;
    }
  }

  public float threeDCutoffSq {
    get {
      if (_threeDCutoffSq >= 0f) {
        return _threeDCutoffSq;
      }
      _threeDCutoffSq = (float) (config.threeDCutoff * config.threeDCutoff);
      return _threeDCutoffSq;
    }
  }

  /// <summary>
  /// Defaults to enabled when no preference is stored; disabling also stops every channel
  /// immediately.
  /// </summary>
  public bool enabled {
    get {
      return PlayerPrefs.GetInt(playerPrefKey, 1) == 1;
    }
    set {
      PlayerPrefs.SetInt(playerPrefKey, value ? 1 : 0);
      if (value == false) {
        StopAll();
      }
    }
  }

  public string id {
    get {
      return config.id;
    }
  }
  
  /// <summary>
  /// Logs and returns null for a null config, a null or empty id, or a channel count of zero.
  /// </summary>
  static public AudioChannelGroup Create (ChannelGroupConfig config, GameObject gameObject) {
    if (config == null || config.id == null || config.id.Length == 0 || config.channelCount == 0) {
      Debug.LogError("SoundGroup - Invalid parameters");
      return null;
    }
    return new AudioChannelGroup(config, gameObject);
  }
  
  /// <summary>
  /// Scans round-robin starting at the channel handed out last: with 4 channels and
  /// lastChannelIndex 2 it checks 2, 3, 0, 1. Returns null when every channel is playing.
  /// </summary>
  AudioChannel GetAvailableChannel() {
    for (int i = 0; i < channels.Length; ++i) {
      int index = (i + lastChannelIndex) % channels.Length;
      AudioChannel channel = channels[index];
      if (!channel.isPlaying) {
        lastChannelIndex = index;
        return channel;
      }
    }
    return null;
  }

  int CountBusyChannels() {
    int count = 0;
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].isPlaying) {
        count = count + 1;
      }
    }
    return count;
  }

  int CountPlayingInstances(AudioClipInfo clipInfo) {
    int count = 0;
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].isPlaying && channels[i].clipInfo == clipInfo) {
        ++count;
      }
    }
    return count;
  }

  /// <summary>
  /// Stops the first channel in array order that plays this clip with a playback time of at least
  /// minAge. In 3D groups that channel's last multiplier must also not exceed the new sound's, so a
  /// nearer or equally near new instance can displace a farther one. Returns false when none
  /// qualifies.
  /// </summary>
  bool StopOldestInstanceWithMinimumAgeAndLower3DMultiplier(AudioClipInfo clipInfo, float minAge, AudioManager.AudioPositionalFunc positionalFunc) {
    float newClipMultiplier = 1f;
    if (config.is3D && positionalFunc != null) {
      newClipMultiplier = Calc3DMultiplier(positionalFunc());
    }
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].clipInfo == clipInfo && channels[i].isPlaying && channels[i].time >= minAge) {
        if (!config.is3D || newClipMultiplier >= channels[i].last3DMultiplier) {
          channels[i].Stop();
          return true;
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Returns the first playing channel whose clip id matches, or null.
  /// </summary>
  public AudioChannel IsClipPlaying(string id) {
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].clipInfo != null && channels[i].clipInfo.id == id && channels[i].isPlaying) {
        return channels[i];
      }
    }
    return null;
  }
  
  /// <summary>
  /// Returns the handler from AudioChannel.Play, or -1 when any gate rejects the request.
  /// </summary>
  public int Play(AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc) {
    if (info.onlyIfNotPlaying) {
      if (IsClipPlaying(info.id) != null) {
        return -1;
      }
    }

    if (config.is3D && positionalFunc == null) {
      DEDebug.LogErrorWithStackTrace("channel group " + id + " is a 3D group, however no positional info was supplied.");
      return -1;
    }
    
    if (!enabled) {
      return -1;
    }

    if (info == null) {
      Debug.LogError("info is null");  
      return -1;
    }

    if (info.allowReplayDelay > 0) {
      if (System.DateTime.Now.Subtract(info.lastPlayed).TotalSeconds < info.allowReplayDelay) {
        return -1;
      }
    }

    // Every playing instance of each listed id is stopped, looping until none remain; this happens
    // before the later checks, so these sounds stay stopped even if the request is then rejected.
    if (info.killSoundIds != null) {
      for (int i = 0; i < info.killSoundIds.Length; ++i) {
        AudioChannel killChannel = IsClipPlaying(info.killSoundIds[i]);
        while (killChannel != null) {
          killChannel.Stop();
          killChannel = IsClipPlaying(info.killSoundIds[i]);
        }
      }
    }

    // Any playing sound from the check list blocks this one.
    if (info.checkSoundIds != null) {
      for (int i = 0; i < info.checkSoundIds.Length; ++i) {
        if (IsClipPlaying(info.checkSoundIds[i]) != null) {
          return -1;
        }
      }
    }

    AudioChannel channel = GetAvailableChannel();

    // With no free channel, forcePlay takes over channel 0 regardless of what it is playing.
    if (channel == null) {
      if (info.forcePlay) {
        channel = channels[0];
        channel.Stop();
      }
      else {
        return -1;
      }
    }

    // This clip is only checked for null here; the channel loads its own clip from the info's
    // variations.
    AudioClip clip = Resources.Load(info.resourcePath) as AudioClip;
    if (clip == null) {
      Debug.LogError("Unable to load audio clip " + info.id + " from path '" + info.resourcePath + "'");
      return -1;
    }

    // Once the instance limit is reached, a new instance goes ahead only if an existing one can be
    // stopped under replaceOldestInstanceMinAge.
    if (info.maxInstances > 0) {
      int instanceCount = CountPlayingInstances(info);
      if (instanceCount >= info.maxInstances) {
        if (info.replaceOldestInstance == true) {
          if (!StopOldestInstanceWithMinimumAgeAndLower3DMultiplier(info, (float) info.replaceOldestInstanceMinAge, positionalFunc)) {
            return -1;
          }
        }
        else {
          return -1;
        }
      }
    }

    return channel.Play(info, positionalFunc);
  }

  /// <summary>
  /// Works on squared distance to the camera position: below the squared radius the factor is 1,
  /// strictly between radius and cutoff it falls linearly in squared distance, and otherwise it is
  /// 0. With radius 10 and cutoff 20, a distance of 15 gives d = 225 and 1 - 125/300 ≈ 0.58.
  /// </summary>
  public float Calc3DMultiplier(Vector2 position) {
    float secondMultiplier = AudioManager.currentCameraZoom;
    float positionMultiplier = 1f;
    float d = (position - AudioManager.currentCameraPosition).sqrMagnitude;
    if (threeDRadiusSq < d && d < threeDCutoffSq) {
      positionMultiplier = 1 - (d - threeDRadiusSq) / (threeDCutoffSq - threeDRadiusSq);
    }
    else if (d < threeDRadiusSq) {
      positionMultiplier = 1f;
    }
    else {
      positionMultiplier = 0f;
    }
    return DE.Min(secondMultiplier, positionMultiplier);
  }
  
  /// <summary>
  /// Only playing channels match, so a handler whose sound has finished or been replaced yields
  /// null, and Stop then returns false.
  /// </summary>
  public AudioChannel GetChannelByHandler(int handler) {
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].isPlaying && channels[i].handler == handler) {
        return channels[i];
      }
    }
    return null;
  }

  public bool Stop(int handler) {
    AudioChannel channel = GetChannelByHandler(handler);
    if (channel != null) {
      channel.Stop();
      return true;
    }
    return false;
  }

  public AudioChannel FindFirstChannelPlaying(string audioId) {
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i].isPlaying && channels[i].clipInfo.id == audioId) {
        return channels[i];
      }
    }
    return null;
  }

  public void StopAll() {
    for (int i = 0; i < channels.Length; ++i) {
      channels[i].Stop();
    }
  }

  /// <summary>
  /// Drives each channel's per-frame fade, volume, filter and chained-sound logic.
  /// </summary>
  public void Update() {
    for (int i = 0; i < channels.Length; ++i) {
      channels[i].Update();
    }
  }

  /// <summary>
  /// Lists busy and total channel counts, flags a full or 3D group, then adds one line per channel.
  /// </summary>
  public string GetStateString() {
    string res = "Group=" + id + " (" + CountBusyChannels() + "/"+ channels.Length + ")" +
      (GetAvailableChannel() == null ? " (full)" : string.Empty) +
      (config.is3D ? " (3D)" : string.Empty) +
      "\n";
    for (int i = 0; i < channels.Length; ++i) {
      res = res + "   " + i + " " + channels[i].GetStateString() + "\n";
    }
    return res;
  }

  /// <summary>
  /// Skips apartFrom so a newly started channel can fade out the rest of its group; idle channels
  /// are left alone.
  /// </summary>
  public void FadeOut(float t, AudioChannel apartFrom = null) {
    for (int i = 0; i < channels.Length; ++i) {
      if (channels[i] != apartFrom && channels[i].isPlaying) {
        channels[i].FadeOut(t);
      }
    }
  }
}
