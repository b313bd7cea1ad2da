/*
 * Polls the server for queued messages and hands each one to a handler picked by its messageType
 * string. Update sends a request_messages request, tagged with a random id and the previous
 * reply's toTime. HandleMessages drops any reply whose echoed lastSentId differs, then walks the
 * numbered entries. Handlers are registered once, in the static constructor.
 */
using System;
using System.Collections.Generic;

public static class DEMessageClient
{
  static DateTime lastResponseTime = DateTime.MinValue;
  static DateTime lastToTime = DateTime.MinValue;
  static int lastSentId = 0;

  static Dictionary<string, DEMessageHandler> handlers = new Dictionary<string, DEMessageHandler>();

  static DEMessageClient()
  {
    AddHandler(new DEMessageHandler_BattleSummary());
    AddHandler(new DEMessageHandler_OnlineGameStateMessages());
  }

  public static void Reset()
  {
    lastResponseTime = DateTime.MinValue;
    lastToTime = DateTime.MinValue;
    // Update never generates -1 because it draws ids from 1 upward, so after a reset every reply
    // is ignored until the next request goes out.
    lastSentId = -1;
  }

  private static void AddHandler(DEMessageHandler h)
  {
    if (handlers.ContainsKey(h.messageType))
    {
      DEDebug.LogError("Handler already registered!");
    }
    // On a duplicate messageType the error is logged and then Dictionary.Add throws, so each type
    // can be registered only once.
    handlers.Add(h.messageType, h);
  }

  public static void HandleMessages(DEObjectData messages)
  {
    if (messages.GetInt("lastSentId") != lastSentId)
    {
      DEDebug.LogWarning("Ignoring message");
      return;
    }

    lastResponseTime = DateTime.Now;
    lastToTime = messages.GetDate("toTime", DateTime.MaxValue);

    // Entries are keyed "0", "1", "2" and so on, and the loop stops at the first missing number:
    // with keys 0, 1 and 3, only 0 and 1 are handled.
    for (int i = 0; messages != null && messages.ContainsKey(i.ToString()); ++i)
    {
      DEObjectData message = messages.GetData(i.ToString());
      if (message == null)
      {
        DEDebug.LogError("Unable to convert number=" + i + " to DEObjectData. Data=" + messages.GetString(i.ToString()));
        continue;
      }
      string messageType = message.GetString("messageType");
      if (messageType == null)
      {
        DEDebug.Log("messageType is null! Message=" + message.ToString());
        continue;
      }

      DEMessageHandler handler = handlers.ContainsKey(messageType) ? handlers[messageType] : null;
      if (handler == null)
      {
        DEDebug.Log("Couldn't find handler for messageType=" + messageType + ". Message=" + message.ToString());
        continue;
      }

      if (!handler.HandleMessage(message))
      {
        DEDebug.LogError("Handling of message failed: " + message.ToString());
        continue;
      }
    }
  }

  public static void Update()
  {
    // 2f/20f minutes is six seconds.
    if (DateTime.Now.Subtract(lastResponseTime).TotalMinutes > 2f / 20f)
    {
      lastSentId = UnityEngine.Random.Range(1, int.MaxValue);
      var sr = new DEServerRequest();
      sr.SetString("action", "request_messages");
      sr.SetDate("fromTime", lastToTime);
      sr.SetInt("lastSentId", lastSentId);
      sr.SetResponseCallback(HandleMessages);
      Game.serverConnection.Enqueue(sr);

      // MaxValue makes the elapsed time negative, so no new request is sent until HandleMessages
      // accepts a reply and sets the timer to now.
      lastResponseTime = DateTime.MaxValue;
    }
  }
}

/// <summary>
/// Replies with messageType battleSummaries go to BattleLog.ReceiveBattleLog and always count as
/// handled.
/// </summary>
public class DEMessageHandler_BattleSummary : DEMessageHandler
{
  public string messageType { get { return "battleSummaries"; } }

  public bool HandleMessage(DEObjectData data)
  {
    BattleLog.ReceiveBattleLog(data);
    return true;
  }
}
