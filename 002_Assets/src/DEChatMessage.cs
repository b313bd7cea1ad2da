/*
 * Carries one chat message and converts it to and from DEObjectData: ToData writes every field
 * under its own key and FromData reads them back, with both enums stored as their int values.
 * Create fills the fields for a new message but leaves id at -1 and troopRequestData unset.
 */
using System;

/// <summary>
/// A message of the public or the group chat, with what the chat shows about its sender.
/// </summary>
public class DEChatMessage
{
    /// <summary>
    /// ToData saves these values as ints, so the numbers of the existing members must stay as they
    /// are for stored or received messages to keep their meaning.
    /// </summary>
    public enum ChatMessageType
    {
        Text = 0,
        TroopRequest = 1,
        TroopRequestUpdate = 2,
        RequestToJoin = 3,
        RequestToJoinUpdate = 4,
        SystemText = 5,
        ReplayShare = 6
    }

    /// <summary>
    /// -1 marks a message without an id; Create keeps it, and FromData passes -1 as the default
    /// when reading it.
    /// </summary>
    public long id = -1;
    public int gameStateId;
    public string playerName;
    public string messageText;
    public ChatMessageType chatMessageType;
    public DEObjectData messageData;
    public DateTime timeStamp;
    public int groupId = -1;
    public string groupName;
    public int totalPoints;
    public PlayerSummary.GroupStatus groupStatus;
    public DateTime shieldExpiresOn;
    public DETroopRequestData troopRequestData;

    public static DEChatMessage Create(string playerName, string text, DEObjectData messageData, int gameStateId, int groupId, string groupName, int totalPoints, DateTime timeStamp, ChatMessageType chatMessageType, PlayerSummary.GroupStatus groupStatus, DateTime shieldExpiresOn)
    {
        DEChatMessage m = new DEChatMessage();
        m.playerName = playerName;
        m.messageText = text;
        m.messageData = messageData;
        m.gameStateId = gameStateId;
        m.groupId = groupId;
        m.groupName = groupName;
        m.totalPoints = totalPoints;
        m.timeStamp = timeStamp;
        m.chatMessageType = chatMessageType;
        m.groupStatus = groupStatus;
        m.shieldExpiresOn = shieldExpiresOn;
        return m;
    }

    public DEObjectData ToData()
    {
        DEObjectData data = new DEObjectData();
        data.SetLong("id", id);
        data.SetInt("gameStateId", gameStateId);
        data.SetString("playerName", playerName);
        data.SetString("messageText", messageText);
        data.SetInt("chatMessageType", (int)chatMessageType);
        data.SetData("messageData", messageData);
        data.SetDate("timeStamp", timeStamp);
        data.SetInt("groupId", groupId);
        data.SetString("groupName", groupName);
        data.SetInt("totalPoints", totalPoints);
        data.SetInt("groupStatus", (int)groupStatus);
        data.SetDate("shieldExpiresOn", shieldExpiresOn);
        // troopRequestData is written only when set, so its key can be missing; FromData hands
        // whatever GetData returns to DETroopRequestData.FromData.
        if (troopRequestData != null)
        {
            data.SetData("troopRequestData", troopRequestData.ToData());
        }
        return data;
    }

    public static DEChatMessage FromData(DEObjectData data)
    {
        DEChatMessage m = null;
        if (data != null)
        {
            m = new DEChatMessage();
            m.id = data.GetLong("id", -1);
            m.gameStateId = data.GetInt("gameStateId");
            m.playerName = data.GetString("playerName");
            m.messageText = data.GetString("messageText");
            // Casting an int to the enum never fails, so a number that matches no member comes
            // through as a bare value rather than an error.
            m.chatMessageType = (ChatMessageType)data.GetInt("chatMessageType", 0);
            m.messageData = data.GetData("messageData");
            m.timeStamp = data.GetDate("timeStamp");
            m.groupId = data.GetInt("groupId", -1);
            m.groupName = data.GetString("groupName");
            m.totalPoints = data.GetInt("totalPoints", 0);
            m.groupStatus = (PlayerSummary.GroupStatus)data.GetInt("groupStatus", 0);
            m.shieldExpiresOn = data.GetDate("shieldExpiresOn");
            m.troopRequestData = DETroopRequestData.FromData(data.GetData("troopRequestData"));
        }
        return m;
    }
}
