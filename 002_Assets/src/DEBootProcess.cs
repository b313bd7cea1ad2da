/*
 * Boots the client. Start queues requests for a new player identity (only when none is stored),
 * the server status and the server time, then starts the connection. Each response callback stores
 * its result: id and key in PlayerPrefs, the time in ServerTime, settings through DE.InitSettings
 * and a pass flag for status. isBootComplete and PercentageComplete read these back, so callers
 * poll them. The protected virtual accessors hold the storage and device-id lookups, so a subclass
 * can redirect them.
 */
using Priralin;
using UnityEngine;

public class DEBootProcess
{
    /// <summary>
    /// Set only from a new_game reply, with false when the server omits it; it stays false when an
    /// identity already existed.
    /// </summary>
    public bool isPlayersFirstSession;

    /// <summary>
    /// When false, maintenance and version-mismatch replies only log a warning instead of showing a
    /// popup.
    /// </summary>
    protected bool showDialogs = true;

    /// <summary>
    /// Set only by a status reply with no maintenance and version "20"; Start clears it.
    /// </summary>
    bool serverStatusPassed;

    DEServerConnection serverConnection;

    public DEBootProcess(DEServerConnection serverConnection)
    {
        this.serverConnection = serverConnection;
    }

    public void Start()
    {
        serverStatusPassed = false;
        // The connection is reset before anything is queued, and all three requests are queued
        // before it starts.
        serverConnection.Reset();
        CheckPlayerIdAndKey();
        RequestServerStatus();
        RequestTimeFromServer();
        serverConnection.Start();
    }

    void CheckPlayerIdAndKey()
    {
        int id = GetGameStateId();
        string key = GetPlayerKey();
        // A new identity is requested only when the id is -1 and the key is null or empty. A
        // missing id with a stored key requests nothing, so isBootComplete stays false.
        if (id == -1)
        {
            if (key == null || key.Length == 0)
            {
                RequestNewPlayerIdAndKey();
            }
        }
    }

    void RequestNewPlayerIdAndKey()
    {
        DEServerRequest req = new DEServerRequest();
        req.SetString("action", "new_game");
        req.SetString("deviceId", GetDeviceIdentifier());
        req.SetString("platform", Application.platform.ToString());
        req.SetResponseCallback((DEObjectData data) =>
        {
            // Both keys must be present; worldId is stored as the game state id.
            if (data != null && data.ContainsKey("playerKey") && data.ContainsKey("worldId"))
            {
                SetGameStateId(data.GetInt("worldId"));
                SetPlayerKey(data.GetString("playerKey"));
                isPlayersFirstSession = data.GetBool("isPlayersFirstSession", false);
            }
            else
            {
                DEDebug.LogError("Invalid response from server!");
            }
        });
        serverConnection.Enqueue(req);
    }

    public void RequestTimeFromServer()
    {
        DEServerRequest req = new DEServerRequest();
        req.SetString("action", "timecheck");
        req.SetString("deviceModel", SystemInfo.deviceModel);
        req.SetString("deviceId", GetDeviceIdentifier());
        req.SetString("platform", Application.platform.ToString());
        req.SetResponseCallback((DEObjectData response) =>
        {
            // Only serverDateTime feeds boot completion, via ServerTime.hasTime. The tournament
            // date is optional, and a settings failure only logs.
            if (response.ContainsKey("serverDateTime"))
            {
                ServerTime.InitServerDateTime(response.GetDate("serverDateTime"));
            }
            else
            {
                DEDebug.LogError("Response doesn't contain servers time.");
            }
            if (response.ContainsKey("currentTournamentEndDate"))
            {
                UIHandler_TournamentCountdown.endingTime = response.GetDate("currentTournamentEndDate");
            }

            // Stays true unless gameSettings is present, non-null and converts to DEGameSettings.
            bool error = true;
            if (response.ContainsKey("gameSettings"))
            {
                DEObjectData d = response.GetData("gameSettings");
                if (d != null)
                {
                    DEGameSettings e = DEObjectData.FromData<DEGameSettings>(d);
                    if (e != null)
                    {
                        DE.InitSettings(e);
                        error = false;
                    }
                }
            }
            if (error)
            {
                DEDebug.LogError("Unable to initialise game settings!");
            }
        });
        serverConnection.Enqueue(req);
    }

    private void RequestServerStatus()
    {
        DEServerRequest req = new DEServerRequest();
        req.SetString("action", "server_status");
        // The version sent and the version compared below are both the literal "20".
        req.SetString("mapVersion", "20");
        req.SetResponseCallback((DEObjectData response) =>
        {
            if (response.GetBool("maintenance"))
            {
                if (showDialogs)
                {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("server_maintenance_t"),
                                                     UIText.Get("server_maintenance_d"),
                                                     delegate { GameScreen_Boot.GoTo(); },
                                                     60, 60, "okay_exclamation",
                                                     delegate { GameScreen_Boot.GoTo(); });
                }
                else
                {
                    DEDebug.LogWarning("Server maintenance");
                }
            }
            else if ("20" != response.GetString("version"))
            {
                if (showDialogs)
                {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("new_version_t"),
                                                     UIText.Get("new_version_d", Game.gameName),
                                                     delegate
                                                     {
                                                         // Both popup buttons open the URL under
                                                         // "url_android" in the status reply, on any
                                                         // platform, and then return to the boot screen.
                                                         string urlKey = "url_android";
                                                         Application.OpenURL(response.GetString(urlKey));
                                                         GameScreen_Boot.GoTo();
                                                     },
                                                     60, 60, "okay_exclamation",
                                                     delegate
                                                     {
                                                         string urlKey = "url_android";
                                                         Application.OpenURL(response.GetString(urlKey));
                                                         GameScreen_Boot.GoTo();
                                                     });
                }
                else
                {
                    DEDebug.LogWarning("An update is available!");
                }
            }
            else
            {
                // Only this branch passes, so maintenance or a version mismatch keeps the boot
                // incomplete.
                serverStatusPassed = true;
            }
        });
        serverConnection.Enqueue(req);
    }

    public bool isBootComplete
    {
        get
        {
            int id = GetGameStateId();
            string key = GetPlayerKey();
            // The key check is only for null, so an empty stored key still counts here.
            if (id != -1 && key != null && ServerTime.hasTime && serverStatusPassed)
            {
                return true;
            }
            return false;
        }
    }

    public float PercentageComplete()
    {
        float stepsComplete = 0;
        int id = GetGameStateId();
        string key = GetPlayerKey();
        if (id != -1)
        {
            stepsComplete++;
        }
        if (key != null)
        {
            stepsComplete++;
        }
        if (ServerTime.hasTime)
        {
            stepsComplete++;
        }
        if (serverStatusPassed)
        {
            stepsComplete++;
        }
        // Each of the four checks adds a quarter. For example, id and key stored but no time and
        // no status pass gives 2 / 4 = 0.5.
        return stepsComplete / 4;
    }

    protected virtual string GetDeviceIdentifier()
    {
        return Game.GetDeviceIdentifier();
    }

    protected virtual void SetGameStateId(int gameStateId)
    {
        // Stored under "HomeTownID", which GameScreen_Town_Battle_Attack_Intro.StartIntro also
        // reads as the attacker id.
        PlayerPrefs.SetInt("HomeTownID", gameStateId);
    }

    protected virtual void SetPlayerKey(string playerKey)
    {
        PlayerPrefs.SetString("playerKey", playerKey);
    }

    protected virtual string GetPlayerKey()
    {
        return PlayerPrefs.GetString("playerKey", null);
    }

    protected virtual int GetGameStateId()
    {
        return PlayerPrefs.GetInt("HomeTownID", -1);
    }
}
