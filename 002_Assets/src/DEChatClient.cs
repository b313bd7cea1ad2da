/*
 * Keeps one chat channel, public or group, in sync with the server by polling. Update decides when
 * to call RequestMessages, which sends the highest id seen and sets waiting until ReceiveMessages
 * handles the reply. ReceiveMessages merges each batch into allMessages, updating existing troop
 * and join requests in place, dropping superseded troop requests and re-sorting by timestamp. Read
 * position and mutes persist in PlayerPrefs under per-channel keys. Outgoing messages go to the
 * server queue and are appended locally at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DEChatClient
{
    bool _isPublic;
    bool waiting;
    bool _hasReceivedMessages = false;
    int _lastKnownGroupId = -1;
    List<DEChatMessage> allMessages = new List<DEChatMessage>();
    /// <summary>
    /// Highest message id accepted so far, sent as lastId; -1 asks for messages from the start.
    /// </summary>
    long lastReceivedId = -1;
    DateTime lastReceivedTime = DateTime.MinValue;

    public DEChatClient(bool isPublic)
    {
        _isPublic = isPublic;
    }

    public int messageCount
    {
        get
        {
            return allMessages.Count;
        }
    }

    public bool isPublic
    {
        get
        {
            return _isPublic;
        }
    }

    public bool isGroupChat
    {
        get
        {
            return !isPublic;
        }
    }

    public string lastReadKey
    {
        get
        {
            // Yields "public_chat_lastread_message" or "group_chat_lastread_message", so each
            // channel tracks its own read position.
            return (isPublic ? "public" : "group") + "_chat_lastread_message";
        }
    }

    public bool hasUnreadMessages
    {
        get
        {
            // Compares the newest message, last after the timestamp sort, against the stored id,
            // which defaults to -1.
            return (lastMessage != null && lastMessage.id > PlayerPrefs.GetInt(lastReadKey, -1));
        }
    }

    public bool hasReceivedMessages
    {
        get
        {
            return _hasReceivedMessages;
        }
    }

    public string MutedPlayerPrefsKey(int gameStateId)
    {
        // The bool prints as "True" or "False", e.g. "True_mutedplayer_42", so a mute applies to
        // one channel only.
        return _isPublic + "_mutedplayer_" + gameStateId;
    }

    public void ResetLastReadKey()
    {
        PlayerPrefs.SetInt(lastReadKey, -1);
    }

    public int lastKnownGroupId
    {
        get
        {
            // This getter has a side effect. On the home-town screen, a changed group id clears
            // the messages and lastReceivedId, so the next poll refetches from the start. On other
            // screens the cached id is returned unchanged.
            if (Game.currentScreen is GameScreen_Town_Home)
            {
                int groupId = (Game.currentScreen as GameScreen_Town_Home).world.groupId;
                if (groupId != _lastKnownGroupId)
                {
                    allMessages = new List<DEChatMessage>();
                    lastReceivedId = -1;
                    _lastKnownGroupId = groupId;
                }
            }
            return _lastKnownGroupId;
        }
    }

    public DEChatMessage lastMessage
    {
        get
        {
            if (allMessages != null && allMessages.Count > 0)
            {
                return allMessages[allMessages.Count - 1];
            }
            return null;
        }
    }

    public void Reset()
    {
        allMessages.Clear();
        waiting = false;
        lastReceivedId = -1;
        lastReceivedTime = DateTime.MinValue;
        _hasReceivedMessages = false;
    }

    public DEChatMessage GetMessage(int index, bool markAsRead = false)
    {
        if (index < allMessages.Count)
        {
            // Marks the newest message as read, not the one at index, and stores its id cast to
            // int.
            if (markAsRead)
            {
                DEChatMessage lastMessage = this.lastMessage;
                if (PlayerPrefs.GetInt(lastReadKey, -1) < lastMessage.id)
                {
                    PlayerPrefs.SetInt(lastReadKey, (int)lastMessage.id);
                }
            }
            return allMessages[index];
        }
        return null;
    }

    private void ReceiveMessages(DEObjectData messages)
    {
        // On a kick, the group membership and chat panel flags are cleared. It returns before
        // waiting is reset, so Update sends no further requests from this client until Reset.
        if (messages != null && messages.GetBool("kicked"))
        {
            UserMessages.Report(Priralin.UIText.Get("kicked_got", Game.lastKnownHomeTown.groupName));
            Game.lastKnownHomeTown.groupId = -1;
            Game.lastKnownHomeTown.groupName = null;
            Game.lastKnownHomeTown.groupStatus = PlayerSummary.GroupStatus._Min;
            UIGroupState.allianceWindow = false;
            UIGroupState.chatPanelOpen = false;
            UIGroupState.chatPanelOpen_Public = true;
            UIGroupState.chatPanelOpen_Group = false;
            UIGroupState.chatPanel_UserKicked = true;
            UIGroupState.chatWindowForceClose = true;
            ResetLastReadKey();
            return;
        }

        waiting = false;
        lastReceivedTime = DE.serverNow;
        // True only when the list was empty before this batch.
        bool wasFirstMessage = allMessages.Count == 0;

        if (messages == null)
        {
            DEDebug.LogWarning("Received null messages");
            return;
        }

        int i = 0;
        // Messages arrive under keys "0", "1", and so on; the first missing index ends the batch.
        for (; ; i++)
        {
            DEObjectData mdata = messages.GetData("" + i);
            if (mdata == null)
            {
                break;
            }

            DEChatMessage m = DEChatMessage.FromData(mdata);
            if (m != null)
            {
                // Muted senders are skipped before lastReceivedId is updated, so their ids do not
                // advance the polling position.
                if (IsMuted(m.gameStateId))
                {
                    continue;
                }

                lastReceivedId = DE.Max(m.id, lastReceivedId);

                // After the first batch, the player's own messages are skipped unless they are
                // troop requests or updates, since SendMessage already added them locally.
                if (!wasFirstMessage)
                {
                    if (m.playerName == PlayerPrefs.GetString("playerName") && m.chatMessageType != DEChatMessage.ChatMessageType.TroopRequest && m.chatMessageType != DEChatMessage.ChatMessageType.TroopRequestUpdate)
                    {
                        continue;
                    }
                }

                DeleteTroopRequestsIfNecessary(m);

                // An update is not added itself. It raises totalTroopsDonated on the same sender's
                // request with a matching troopRequestId, and only if the new total is larger.
                if (m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequestUpdate)
                {
                    for (int j = 0; j < allMessages.Count; j++)
                    {
                        if (allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest && allMessages[j].gameStateId == m.gameStateId)
                        {
                            DETroopRequestData original = allMessages[j].troopRequestData;
                            DETroopRequestData updateData = m.troopRequestData;
                            if (original.troopRequestId == updateData.troopRequestId && updateData.totalTroopsDonated > original.totalTroopsDonated)
                            {
                                original.totalTroopsDonated = updateData.totalTroopsDonated;
                                break;
                            }
                        }
                    }
                }
                else if (m.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate)
                {
                    // Replaces the data of the first join request with the same joinRequestId; the
                    // update itself is not added.
                    for (int j = 0; j < allMessages.Count; j++)
                    {
                        if (allMessages[j].chatMessageType == DEChatMessage.ChatMessageType.RequestToJoin && allMessages[j].messageData != null &&
                            allMessages[j].messageData.GetInt("joinRequestId") == m.messageData.GetInt("joinRequestId"))
                        {
                            allMessages[j].messageData = m.messageData;
                            break;
                        }
                    }
                }
                else
                {
                    allMessages.Add(m);
                }
            }
        }

        // List.Sort is not stable, so messages with equal timestamps may change order.
        allMessages.Sort((DEChatMessage a, DEChatMessage b) =>
        {
            return a.timeStamp.CompareTo(b.timeStamp);
        });
        _hasReceivedMessages = true;
    }

    private void DeleteTroopRequestsIfNecessary(DEChatMessage m)
    {
        // A new troop request removes every earlier one from the same sender, since MaxValue
        // matches any timestamp.
        if (m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest)
        {
            DeleteTroopRequestsForUser(m.gameStateId, DateTime.MaxValue);
        }
        else if (m.chatMessageType == DEChatMessage.ChatMessageType.SystemText && m.messageData != null)
        {
            // System texts of type 1 or 2 remove troop requests by gameStateIdA that are older
            // than the system message.
            if (m.messageData.GetInt("systemTextType") == 2)
            {
                DeleteTroopRequestsForUser(m.messageData.GetInt("gameStateIdA"), m.timeStamp);
            }
            else if (m.messageData.GetInt("systemTextType") == 1)
            {
                DeleteTroopRequestsForUser(m.messageData.GetInt("gameStateIdA"), m.timeStamp);
            }
        }
    }

    private void DeleteTroopRequestsForUser(int userGameStateId, DateTime olderThan)
    {
        for (int i = 0; i < allMessages.Count; i++)
        {
            if (allMessages[i].chatMessageType == DEChatMessage.ChatMessageType.TroopRequest && allMessages[i].gameStateId == userGameStateId && allMessages[i].timeStamp < olderThan)
            {
                allMessages.RemoveAt(i);
                i--;
            }
        }
    }

    public void Update()
    {
        // Polls only when no request is pending and more than one second of server time has passed
        // since the last reply. The initial MinValue passes at once.
        if (!waiting)
        {
            if (DE.serverNow.Subtract(lastReceivedTime).TotalSeconds > 1d)
            {
                // For the public channel the group id is never read, so the getter's side effect
                // runs only for group chat, where a negative id stops polling.
                if (isPublic || lastKnownGroupId >= 0)
                {
                    // If player are on the public/group chat window, we want to get new messages as fast as possible
                    if (isPublic && UIGroupState.chatPanelOpen_Public)
                    {
                        RequestMessages();
                    }
                    else if (!isPublic)
                    {
                        if (UIGroupState.chatPanelOpen_Group)
                        {
                            RequestMessages();
                        }
                        else if (DE.serverNow.Subtract(lastReceivedTime).TotalSeconds > 20d) // Every 20 seconds if not opened
                        {
                            RequestMessages();
                        }
                    }
                }
            }
        }
    }

    void RequestMessages()
    {
        DEServerRequest req = new DEServerRequest();
        if (!_isPublic)
        {
            req.SetString("action", "get_group_messages");
        }
        else
        {
            req.SetString("action", "get_public_messages");
        }
        // Asks only for messages newer than the highest id accepted so far.
        req.SetLong("lastId", lastReceivedId);
        req.SetResponseCallback(new DEServerRequest.ServerResponseCallback(ReceiveMessages));
        Game.serverConnection.Enqueue(req);
        waiting = true;

    }

    public void SendTextMessage(string playerName, string message)
    {
        if (message == null || message.Length == 0)
        {
            return;
        }

        // Text is filtered before sending; null or empty text is ignored.
        message = DEVulgarityFilter.Filter(message);

        DEGameState currTown = Game.lastKnownHomeTown;
        // The message is built from the current home town's details and stamped with server time.
        DEChatMessage m = DEChatMessage.Create(playerName, message, null, currTown.worldId, currTown.groupId, currTown.groupName, currTown.totalPoints, DE.serverNow, DEChatMessage.ChatMessageType.Text, currTown.groupStatus, currTown.shieldExpiresOn);
        SendMessage(m);
    }

    public void SendMessage(DEChatMessage m)
    {
        DEServerRequest req = new DEServerRequest();
        if (_isPublic)
        {
            req.SetString("action", "post_public_message");
        }
        else
        {
            req.SetString("action", "post_group_message");
        }
        req.SetData("message", m.ToData());
        Game.serverConnection.Enqueue(req);
        // Appended without sorting; the next received batch re-sorts the list.
        allMessages.Add(m);
    }

    public void MutePlayer(int playerId)
    {
        // Stores an expiry 5 days ahead in local time, as DateTime text that IsMuted parses back.
        PlayerPrefs.SetString(MutedPlayerPrefsKey(playerId), DateTime.Now.AddDays(5).ToString());
    }

    public bool IsMuted(int playerId)
    {
        string value = PlayerPrefs.GetString(MutedPlayerPrefsKey(playerId), null);
        DateTime dt;
        // An unparseable or missing value means not muted. An expired mute deletes its key and
        // also reads as not muted.
        if (value != null && DateTime.TryParse(value, out dt))
        {
            if (DateTime.Now < dt)
            {
                return true;
            }
            else
            {
                PlayerPrefs.DeleteKey(MutedPlayerPrefsKey(playerId));
            }
        }
        return false;
    }
}
