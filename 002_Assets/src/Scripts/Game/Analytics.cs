/*
 * Fans each analytics call out to every registered AnalyticsInterface in list order, so the game
 * logs screens, events, timings and user ids through one static entry point.
 */
using UnityEngine;
using System.Collections.Generic;

public static partial class Analytics {
  private static List<AnalyticsInterface> allInterfaces = new List<AnalyticsInterface>();
  /// <summary>
  /// Runs the two-argument Init with the app store reported by Middleware, then starts a session on
  /// every interface.
  /// </summary>
  public static void Init(Priralin.ConfigFileContents config) {
    Init(config, Middleware.GetAppStore());
    StartSession();
  }
  public static void StartSession() {
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].StartSession();
    }
  }
  public static void Flush() {
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].Flush();
    }
  }
  /// <summary>
  /// Flushes pending data first, then stops the session and shuts down each interface in turn.
  /// </summary>
  public static void Shutdown() {
    Flush();
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].StopSession();
      allInterfaces[i].Shutdown();
    }
  }
  public static void LogScreen(string title) {
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].LogScreen(title);
    }
  }
  public static void LogEvent(string eventLabel, string eventCategory, string eventAction, long value=0) {
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].LogEvent(eventLabel, eventCategory, eventAction, value);
    }
  }

  /// <summary>
  /// The id is also persisted under AnalyticsUserId before it is passed to each interface.
  /// </summary>
  public static void SetUserId(string userId) {
    PersistentData.SetString("AnalyticsUserId", userId);
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].SetUserId(userId);
    }
  }

  public static void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel) {
    for (int i = 0; i < allInterfaces.Count; i++) {
      allInterfaces[i].LogTiming(timingCategory, timingInterval, timingName, timingLabel);
    }
  }
}
