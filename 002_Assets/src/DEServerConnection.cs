/*
 * Requests wait in a first-in-first-out list and only the head is ever in flight. Update has to be
 * called regularly, because it advances the session, collects the head's reply and sends the next
 * request. A request leaves the list only when a non-null reply arrives, so a lost session, a null
 * reply or a refused send leaves it at the head to be sent again.
 */
using System.Collections.Generic;
using UnityEngine;

// Sends the queued server requests one at a time through the ClientSession, adding the player's identity,
// and hands each decoded reply to the request's callback.
public class DEServerConnection
{
    ClientSession clientSession;
    /// <summary>
    /// Pending requests in send order; index 0 is the one in flight while requestInProgress is
    /// true.
    /// </summary>
    List<DEServerRequest> queue = new List<DEServerRequest>();
    /// <summary>
    /// True from a send the session accepted until that send's reply is taken or the session drops.
    /// </summary>
    bool requestInProgress;

    public DEServerConnection(ClientSession clientSession)
    {
        this.clientSession = clientSession;
    }

    public int queueSize
    {
        get { return queue.Count; }
    }

    public ClientSession GetClientSession()
    {
        return clientSession;
    }

    public void Reset()
    {
        queue.Clear();
        requestInProgress = false;
        clientSession.Reset();
    }

    public void Start()
    {
        clientSession.Start();
    }

    public bool SessionEstablished()
    {
        return clientSession.SessionEstablished();
    }

    /// <summary>
    /// Only queues the request; nothing is sent until the next Update finds the session ready.
    /// </summary>
    public virtual void Enqueue(DEServerRequest request)
    {
        queue.Add(request);
    }

    public virtual void Update()
    {
        clientSession.Update();

        // Checked before looking for a response, so a reply is never taken from a session that has
        // already dropped.
        if (requestInProgress && !clientSession.SessionEstablished())
        {
            // The session was lost (and reset); the head request is sent again on the next session.
            requestInProgress = false;
        }

        if (requestInProgress && clientSession.ResponseReceived())
        {
            requestInProgress = false;
            DEObjectData response = clientSession.ConsumeResponseData();
            // On a null reply the request stays at the head, and with requestInProgress cleared
            // the send step below resends it.
            if (response != null)
            {
                DEServerRequest request = queue[0];
                queue.RemoveAt(0);
                if (request.responseCallback != null)
                {
                    request.responseCallback(response);
                }
            }
        }

        if (!requestInProgress && queue.Count > 0 && clientSession.IsReady())
        {
            // The player fields are written to the data returned by GetCopy, not to the queued
            // request, so a resend starts from the request as it was enqueued.
            DEObjectData data = queue[0].GetCopy();
            int gameStateId = GetPlayersGameStateId();
            // With no stored HomeTownID (-1), the request goes out without playerWorldId or
            // playerKey.
            if (gameStateId != -1)
            {
                data.SetInt("playerWorldId", gameStateId);
                data.SetString("playerKey", GetPlayerKey());
            }
            // If Request returns false, the head stays queued and is tried again on a later
            // Update.
            requestInProgress = clientSession.Request(data);
        }
    }

    public virtual void Finalise()
    {
        queue.Clear();
        requestInProgress = false;
        clientSession.Reset();
    }

    protected virtual int GetPlayersGameStateId()
    {
        return PlayerPrefs.GetInt("HomeTownID", -1);
    }

    protected virtual string GetPlayerKey()
    {
        return PlayerPrefs.GetString("playerKey", null);
    }
}
