/*
 * Wraps one Unity AudioSource, created on its own child GameObject, as a playback slot owned by an
 * AudioChannelGroup. Play loads a clip, resets fade and timing state and returns a positive
 * handler. The per-frame Update then advances fade-in and fade-out, reapplies the volume and the
 * 3D high-pass filter, and fires any chained sound once its start time is reached. Volume is the
 * product of a 3D distance factor, the fade-out and fade-in factors and the clip's own volume, so
 * each part is tracked separately and recombined every frame.
 */
using System;
using UnityEngine;

public class AudioChannel {
  public AudioSource _audioSource;
  public AudioClipInfo _clipInfo;

  public AudioSource audioSource { get { return _audioSource; } }
  public AudioClipInfo clipInfo { get { return _clipInfo; } }

  public float fadeOutTimeElapsed = 0f;

  public float totalTimePlaying = 0;

  public bool startSoundAtStartedSound = false;

  private AudioChannelGroup group;

  public int handler = -1;

  AudioChannel() {
  }

  /// <summary>
  /// Logs and returns null when either argument is null; otherwise the child object is named from
  /// the group id plus " #" and the index, and parented under parentGameObject.
  /// </summary>
  public static AudioChannel Create(GameObject parentGameObject, AudioChannelGroup group, int index) {
    if (parentGameObject == null || group == null) {
      Debug.LogError("gameObject or group are null");
      return null;
    }
    GameObject channelGameObject = new GameObject(group.id + " #" + index);
    AudioChannel channel = new AudioChannel();
    channel._audioSource = channelGameObject.AddComponent<AudioSource>();
    channel.group = group;
    channelGameObject.transform.parent = parentGameObject.transform;
    return channel;
  }

  public bool isPlaying {
    get {
      return audioSource.isPlaying;
    }
  }

  public AudioClip clip {
    get {
      return audioSource.clip;
    }
  }

  public float time {
    get {
      return audioSource.time;
    }

    set {
      audioSource.time = value;
    }
  }

  public void Stop() {
    audioSource.Stop();
  }

  /// <summary>
  /// Negative means no fade-out is in progress, and FadeOutVolume then returns 1.
  /// </summary>
  public float fadeOutTime = -1f;
  /// <summary>
  /// If a fade-out is already running and the new time is over 1 ms, the fade is only ever
  /// shortened, and elapsed time is rescaled so the current volume is kept: with fadeOutTime 2 and
  /// 0.5 elapsed (volume 0.75), FadeOut(1) leaves 1.5 remaining, so fadeOutTime becomes 1 and
  /// elapsed 0.25, still volume 0.75. A longer request is ignored; in every other case the fade
  /// restarts from full volume.
  /// </summary>
  public void FadeOut(float time) {
    if (fadeOutTime >= 0f && time > 1.0f/1000.0f) {
      if (fadeOutTime - fadeOutTimeElapsed > time) {
        float currentVolume = FadeOutVolume();
        fadeOutTime = time;
        fadeOutTimeElapsed = (1f - currentVolume) * fadeOutTime;
      }
    }
    else {
      fadeOutTime = time;
      fadeOutTimeElapsed = 0f;
    }
  }

  public float FadeOutVolume() {
    if (fadeOutTime < 0f) {
      return 1f;
    }
    else if (fadeOutTime < 0.0001f) {
      return 0f;
    }
    else {
      return Mathf.Clamp01(1 - fadeOutTimeElapsed / fadeOutTime);
    }
  }

  /// <summary>
  /// Advances the fade by this frame's delta and returns the new factor; once it drops below 0.0001
  /// the source is stopped, which is how faded sounds end.
  /// </summary>
  private float Update_FadeOut() {
    if (fadeOutTime < 0f) {
      return 1f;
    }
    fadeOutTimeElapsed += Time.deltaTime;
    float volume = FadeOutVolume();
    if (volume < 0.0001f) {
      Stop();
    }
    return volume;
  }

  public float fadeInTime = -1f;
  public float fadeInTimeElapsed = -1f;
  /// <summary>
  /// Mirrors FadeOut: a running fade-in is only shortened, keeping the current volume, e.g.
  /// fadeInTime 2 with 1 elapsed (volume 0.5) and FadeIn(0.5) gives fadeInTime 0.5 and elapsed
  /// 0.25.
  /// </summary>
  public void FadeIn(float time) {
    if (fadeInTime >= 0f && time > 1/1000f) {
      if (fadeInTime - fadeInTimeElapsed > time) {
        float currentVolume = FadeInVolume();
        fadeInTime = time;
        fadeInTimeElapsed = currentVolume * fadeInTime;
      }
    }
    else {
      fadeInTime = time;
      fadeInTimeElapsed = 0f;
    }
  }

  public float FadeInVolume() {
    if (fadeInTime > 0.0001f) {
      return Mathf.Clamp01(fadeInTimeElapsed / fadeInTime);
    }
    else {
      return 1f;
    }
  }

  /// <summary>
  /// When the fade completes, fadeInTime is reset to -1 so FadeInVolume returns a flat 1 from then
  /// on.
  /// </summary>
  private void Update_FadeIn() {
    if (fadeInTime > 0f) {
      fadeInTimeElapsed += Time.deltaTime;
      if (fadeInTimeElapsed / fadeInTime >= 1.0f) {
        fadeInTime = -1f;
        fadeInTimeElapsed = 0f;
      }
    }
  }

  /// <summary>
  /// Shared by every channel in every group; if the increment wraps negative it is reset to 0,
  /// keeping handlers non-negative so -1 still signals failure.
  /// </summary>
  private static int handlerCounter = 0;
  public int Play(AudioClipInfo info, AudioManager.AudioPositionalFunc positionalFunc) {
    if (info != null) {
      // The clip path is chosen on each play from the info's variations, so repeated plays can
      // load different clips.
      string path = info.SelectClipFromVariations();
      AudioClip clip = Resources.Load(path) as AudioClip;
      
      if (clip != null) {
        this.positionalFunc = positionalFunc;
        _clipInfo = info;
        // All fade, chain and timing state is reset here because channels are reused between
        // plays.
        fadeOutTime = -1f;
        fadeOutTimeElapsed = 0f;
        fadeInTime = (float)info.fadeInTime;
        fadeInTimeElapsed = 0f;
        startSoundAtStartedSound = false;
        totalTimePlaying = 0f;

        audioSource.clip = clip;
        audioSource.loop = info.loop;
        // Volume and filter are set before Play so the first audible frame already has the fade-in
        // and 3D values.
        audioSource.volume = ComputeVolume();
        UpdateHighPassFilter();
        audioSource.Play();
        
        // Read by AudioChannelGroup.Play to enforce allowReplayDelay.
        info.lastPlayed = System.DateTime.Now;

        handlerCounter++;
        if (handlerCounter < 0) {
          handlerCounter = 0;
        }
        handler = handlerCounter;

        // A non-negative fadeOutGroup fades every other playing channel in the same group over
        // that many seconds, leaving this one untouched.
        if (info.fadeOutGroup >= 0) {
          group.FadeOut((float)info.fadeOutGroup, this);
        }

        return handler;
      }
      else {
        Debug.LogError("Unable to load sound clip " + info.resourcePath);  
      }
    }
    else {
      Debug.LogError("info is null");
    }
    return -1;
  }

  /// <summary>
  /// In 3D groups the filter is added on demand, and its cutoff rises from highPassMin toward
  /// highPassMax with the cube of (1 - 3D multiplier): a multiplier of 0.5 gives 0.125 of the
  /// range. Non-3D groups remove any filter.
  /// </summary>
  void UpdateHighPassFilter() {
    if (group.config.is3D) {
      AudioHighPassFilter hfp = audioSource.gameObject.GetComponent<AudioHighPassFilter>();
      if (hfp == null) {
        hfp = audioSource.gameObject.AddComponent<AudioHighPassFilter>();
      }
      if (hfp != null) {
        float multiplier = 1 - Calc3DMultiplier();
        hfp.cutoffFrequency = (float)(group.config.highPassMin + multiplier * multiplier * multiplier * (group.config.highPassMax - group.config.highPassMin));
      }
    }
    else {
      AudioHighPassFilter hfp = audioSource.gameObject.GetComponent<AudioHighPassFilter>();
      if (hfp != null) {
        GameObject.Destroy(hfp);
      }
    }
  }

  AudioManager.AudioPositionalFunc positionalFunc;
  /// <summary>
  /// Also stores the result in last3DMultiplier, which the group compares when replacing instances;
  /// positionalFunc is called unguarded, and the group's Play rejects 3D requests that lack one.
  /// </summary>
  public float Calc3DMultiplier() {
    last3DMultiplier = group.Calc3DMultiplier(positionalFunc());
    return last3DMultiplier;
  }

  /// <summary>
  /// Returns 0 before any clip info is set. In 3D groups the distance factor is mapped into
  /// [min3DMultiplier, 1]: with min3DMultiplier 0.2 and a multiplier of 0.5 the factor is 0.2 + 0.8
  /// * 0.5 = 0.6.
  /// </summary>
  public float ComputeVolume() {
    if (clipInfo != null) {
      float volume = 1;
      if (group.config.is3D) {
        float s_3d_min = (float)group.config.min3DMultiplier;
        volume = s_3d_min + (1f - s_3d_min) * Calc3DMultiplier();
      }
      return volume * FadeOutVolume() * FadeInVolume() * clipInfo.GetVolume();
    }
    return 0f;
  }

  /// <summary>
  /// Triggers the chained sound once, when total playing time first reaches its configured time,
  /// passing on this channel's positional function if it has one; Play clears the flag.
  /// </summary>
  public void Update_StartSoundAt() {
    if (clipInfo.startSoundAt != null && startSoundAtStartedSound == false) {
      if (totalTimePlaying >= clipInfo.startSoundAt.time) {
        if (positionalFunc != null) {
          AudioManager.Play(clipInfo.startSoundAt.audioClipId, positionalFunc);
        }
        else {
          AudioManager.Play(clipInfo.startSoundAt.audioClipId);
        }
        startSoundAtStartedSound = true;
      }
    }
  }

  public float last3DMultiplier = 1f;

  /// <summary>
  /// Fade-in runs before fade-out, and both run before the volume is recomputed. isPlaying is
  /// checked again because Update_FadeOut may have stopped the source, so a finished sound neither
  /// accumulates time nor fires its chained sound.
  /// </summary>
  public void Update() {
    if (clipInfo != null) {
      if (isPlaying) {
        Update_FadeIn();
        Update_FadeOut();
        audioSource.volume = ComputeVolume();
        UpdateHighPassFilter();
      
        if (isPlaying) {
          totalTimePlaying += Time.deltaTime;
          Update_StartSoundAt();
        }
      }
    }
  }

  /// <summary>
  /// Builds a debug line of clip id, volume as a whole percentage, playback time or [stopped], and
  /// the filter cutoff when a filter exists.
  /// </summary>
  public string GetStateString() {
    AudioHighPassFilter hpf = audioSource.gameObject.GetComponent<AudioHighPassFilter>();
    return 
      (_clipInfo != null ? _clipInfo.id : string.Empty) + 
      "  V=" + (int)(ComputeVolume() * 100) + 
      " " + (!isPlaying ? "[stopped]" : time.ToString()) +
      (hpf != null ? " hpf=" + hpf.cutoffFrequency : string.Empty);
  }
}
