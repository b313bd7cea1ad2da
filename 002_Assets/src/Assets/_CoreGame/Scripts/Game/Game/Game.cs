/*
 * Acts as the single MonoBehaviour that starts the client and then drives it every frame. Start
 * builds the server connection, initialises analytics, text, the UI system and audio, and
 * registers one instance of each GameScreen under its GameScreenId. It then goes to the boot
 * screen or, in offline mode, straight to the home town. ActivateScreen swaps the current screen,
 * and the Unity callbacks (Update, OnGUI, focus, pause, quit) are passed on to whichever screen is
 * current. Shared state lives in static fields (current screen, screen table, server connection,
 * UI root, parsed config), so other classes reach it through Game without holding a reference to
 * the component.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections.Generic;
using Facebook;
using Priralin;
using Profiler = Priralin.Profiler;

public class Game : MonoBehaviour
{
	/// <summary>
	/// Root of the UI tree, created in InitUISystem; static members that read it, such as
	/// uiCurrentInteractionPriority, fail if they are used before Start has run.
	/// </summary>
	static private UI uiRoot;
	static private UIControl_DrawCall _uiDrawCall;
	public static UIControl_DrawCall uiDrawCall
	{
		get
		{
			return _uiDrawCall;
		}
	}

	/// <summary>
	/// Native entry point linked into the iOS player; GetDeviceIdentifier calls it only when
	/// Application.platform is IPhonePlayer.
	/// </summary>
	[DllImport("__Internal", EntryPoint = "__GetIFA")] extern static private string __GetIFA();

	/// <summary>
	/// Per-frame switches checked in Update and flipped from the Performance debug menu; turning
	/// one off skips only that stage. They are plain fields, so unlike the PlayerPrefs settings
	/// they reset on each launch.
	/// </summary>
	public bool uiUpdateEnabled = true;
	public bool gameUpdateEnabled = true;
	public bool lateUpdateEnabled = true;

	static private GameScreen _currentScreen = null;
	/// <summary>
	/// Filled once in Start through InitAndAddScreen; keys must be unique, because Dictionary.Add
	/// throws on a repeated GameScreenId.
	/// </summary>
	static private Dictionary<GameScreenId, GameScreen> gameScreens = new Dictionary<GameScreenId, GameScreen>();

	// So that we don't have to drill down to the "current screen" from outside the Game class.
	public static GameScreen currentScreen
	{
		get
		{
			return _currentScreen;
		}
	}

	public static string gameName
	{
		get
		{
			return UIText.Get("game_name");
		}
	}

	static private DEGameState _lastKnownHomeTown = null;
	public static DEGameState lastKnownHomeTown
	{
		get { return _lastKnownHomeTown; }
	}

	/// <summary>
	/// Stored in PlayerPrefs as 1 or 0 so it survives restarts; Start reads it only once, so a
	/// change made from the debug menu takes effect on the next launch.
	/// </summary>
	public static bool offlineMode {
		get {
			return PlayerPrefs.GetInt("gameOfflineMode", 0) == 1;
		}
		set {
			PlayerPrefs.SetInt("gameOfflineMode", value ? 1 : 0);
		}
	}

	/// <summary>
	/// Set in Start to a recorder or a plain connection depending on the DE.RecordStressTest
	/// preference; null until Start runs.
	/// </summary>
	static private DEServerConnection _serverConnection = null;
	public static DEServerConnection serverConnection {
		get {
			return _serverConnection;
		}
	}

	static private ConfigFileContents _configFileContents = null;
	public static ConfigFileContents configFileContents
	{
		// Parses the Config/Config text resource on first access and caches the result; if parsing
		// yields null, the next access parses again.
		get
		{
			if(_configFileContents != null)
			{
				return _configFileContents;
			}
			_configFileContents = ConfigFileParser.ParseTextResource("Config/Config");
			return _configFileContents;
		}
	}

	/// <summary>
	/// Order matters here: the server connection must exist before any screen activates,
	/// InitUISystem must run before InitAndAddScreen because each screen's Init adds UI controls,
	/// and all screens must be registered before the GoTo calls at the end.
	/// </summary>
	void Start()
	{
		// When the session reports an error with a title and message, a confirm popup is shown
		// whose two callbacks are both GameScreen_Boot.GoTo, so either choice sends the player
		// back through boot.
		ClientSession session = new ClientSession(
			delegate(string title, string message)
			{
				PopupWindows.DisplayConfirmPopUp(title,
					message,
					GameScreen_Boot.GoTo, 60, 60,
					"okay_exclamation", GameScreen_Boot.GoTo); // Retry.
			}
		);
		// GetInt returns 0 for an unset key, so the plain connection is the default; the debug
		// menu sets the key.
		if (PlayerPrefs.GetInt("DE.RecordStressTest") == 1)
		{
			_serverConnection = new DEServerConnectionRecorder(session);
		}
		else
		{
			_serverConnection = new DEServerConnection(session);
		}

		UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
		Application.targetFrameRate = 60; // A value of -1 would mean to use the quality settings.
		// With GUI layout off, OnGUI gets no layout pass, so it may use only fixed-Rect GUI calls,
		// which is what OnGUI below does.
		base.useGUILayout = false;

		Analytics.Init(configFileContents);
		BuildVersionChecker.Init(configFileContents);

		FB.Init(OnFBInitComplete, OnFBHideUnity);

		Middleware.InitSpreadsheetSystem();
		DEVulgarityFilter.Load();

		GameInAppPurchaseManager.Init();

		SpriteAnimPlayer.playAudioClipFunc = AudioManager.Play;

		DEFrameworkBindings.Init ();
		
		InitUISystem();

		DEClientBindings.Init();

		InitAndAddScreen(GameScreenId.Boot, new GameScreen_Boot());
		InitAndAddScreen(GameScreenId.Load, new GameScreen_Load());
		InitAndAddScreen(GameScreenId.Town_Home, new GameScreen_Town_Home());
		InitAndAddScreen(GameScreenId.Town_Visit, new GameScreen_Town_Visit());
		InitAndAddScreen(GameScreenId.Town_Battle, new GameScreen_Town_Battle_Attack());
		InitAndAddScreen(GameScreenId.Town_BattleReplay, new GameScreen_Town_Battle_Replay());
		InitAndAddScreen(GameScreenId.Town_BattleSinglePlayer, new GameScreen_Town_Battle_Attack_SinglePlayer());
		InitAndAddScreen(GameScreenId.Town_Intro, new GameScreen_Town_Battle_Attack_Intro());

		AudioManager.Init("Audio/AudioConfig");

		AddDebugMenus();
	
		ChartboostSDK.Chartboost.cacheRewardedVideo(ChartboostSDK.CBLocation.Default);

		// Offline mode skips the boot screen. Server time is seeded from the local clock, and the
		// message and chat clients are reset here because GameScreen_Boot.OnActivate, which
		// normally resets them, never runs.
		if(offlineMode)
		{
			ServerTime.InitServerDateTime(DateTime.Now);
			DEMessageClient.Reset();
			DEChatClientManager.Reset();
			GameScreen_Town_Home.GoTo();
		}
		else
		{
			GameScreen_Boot.GoTo();
		}
	}

	private void OnFBInitComplete()
	{
	}

	private void OnFBHideUnity(bool isGameShown)
	{
		Debug.Log("Is game showing? " + isGameShown);
	}

	/// <summary>
	/// Runs the screen's Init before storing it. A null screen is ignored, and a repeated id throws
	/// from Dictionary.Add after Init has already run.
	/// </summary>
	public static void InitAndAddScreen(GameScreenId id, GameScreen s)
	{
		if(s != null)
		{
			s.Init();		// A virtual function that each GameScreen can use to do one-off
							// initialisation, such as adding UIControls to the Root control.
			gameScreens.Add(id, s);
		}
	}

	/// <summary>
	/// Sets the language before UIText.Init so the main text table loads in that language, then
	/// merges the extra GC text. The ui0DrawCall control becomes the parent that screens reach
	/// through Game.uiDrawCall and is placed on the UI layer. AtlasChanged is hooked last, once the
	/// root exists.
	/// </summary>
	private void InitUISystem()
	{
		DELanguageSetting.InitDefaultLanguage ();
		UIText.Init( Spreadsheet.FromResourceName( "Spreadsheets/Text/GameText" ), DELanguageSetting.CurrentLanguageId );
		UIText.LoadAdditionalText( Spreadsheet.FromResourceName("_GC/Spreadsheets/Text/GCText") );
		UIControlInfo.zOffsetFunc = RenderZOffsets.ZOffsetFunc;
		ReadUIConfigFiles();
		uiRoot = new UI();
		_uiDrawCall = UISystem.CreateControl<UIControl_DrawCall>("ui0DrawCall");
		uiRoot.Add(_uiDrawCall);
		_uiDrawCall.GetGameObject().layer = LayerMask.NameToLayer("UI");
		UISystem.atlasChangedCallback = AtlasChanged;
	}

	public static int uiCurrentInteractionPriority
	{
		get
		{
			return uiRoot.currentInteractionPriority;
		}
	}

	private void ReadUIConfigFiles()
	{
		UISystem.RegisterConfig(DE.GCPrefix("Atlases/UI/UIDefs"));
		UISystem.RegisterConfig("Atlases/UI/MainUI");
		UISystem.RegisterConfig("Atlases/Map/MapUI");


		// The GC UI definitions are registered only when DE.isGC; a failed registration is logged
		// and startup carries on.
		if(DE.isGC)
		{
			if (!UISystem.RegisterConfig(DE.GCPrefix ("Atlases/UI/GCUIDefs")))
			{
				DEDebug.Log ("Failed to register");
			}
		}

		// Registers the atlases listed as register_atlas_0, register_atlas_1 and so on, stopping
		// at the first missing index; keys 0, 1 and 3 would register only the first two.
		for(int i = 0; configFileContents.ContainsKey("register_atlas_" + i); ++i)
		{
			UISystem.RegisterAtlas(configFileContents.GetString("register_atlas_" + i));
		}
	}

	public static void SetLastKnownHomeTown(DEGameState t)
	{
		_lastKnownHomeTown = t;
	}
	
	/// <summary>
	/// Returns false and leaves the current screen unchanged when the id has no registered screen.
	/// Otherwise the old screen's OnDeactivate runs before the new one's OnActivate. Activating the
	/// screen that is already current deactivates and then reactivates the same object.
	/// </summary>
	public static bool ActivateScreen (GameScreenId id)
	{
		GameScreen screen = null;
		if(gameScreens.ContainsKey(id))
		{
			screen = gameScreens[id];
		}

		if(screen == null)
		{
			Debug.LogError("Invalid screen: " + id);
			return false;
		}

		if(_currentScreen != null)
		{
			_currentScreen.OnDeactivate();
		}
		_currentScreen = screen;
		screen.OnActivate();

		return true;
	}
	
	void OnApplicationFocus(bool gained)
	{
		if(currentScreen != null)
		{
			currentScreen.OnApplicationFocus(gained);
		}
	}
	
	void OnApplicationPause(bool pause)
	{
		if(currentScreen != null)
		{
			currentScreen.OnApplicationPause(pause);
		}
	}

	/// <summary>
	/// Each frame runs the screen's Update, then the UI update, then the screen's LateUpdate, so
	/// LateUpdate always runs after the UI has handled this frame. Server time and the connection
	/// are pumped inside the Update profiler section. Purchases, audio, map bounds and version
	/// checks run after that section, and no debug flag switches them off.
	/// </summary>
	void Update()
	{
		Profiler.StartSection("Update");

		if(gameUpdateEnabled)
		{
			if (currentScreen != null)
			{
				Profiler.StartSection("currentScreen.Update()");
				currentScreen.Update();
				Profiler.EndSection();
			}
		}

		if(uiUpdateEnabled)
		{
			Profiler.StartSection("uiRoot.Update()");
			UIHandler_AnyInteraction.ResetState();
			uiRoot.Update();
			Profiler.EndSection();
		}

		if(lateUpdateEnabled)
		{
			if(currentScreen != null)
			{
				Profiler.StartSection("currentScreen.LateUpdate()");
				currentScreen.LateUpdate();
				Profiler.EndSection();
			}
		}
		
		ServerTime.Update();
		serverConnection.Update();

		Profiler.EndSection();

		GameInAppPurchaseManager.Update();
		AudioManager.Update(Map.GetCameraWorldPos(),Map.zoomPercentage);

		Map.KeepMapWithinView();

		BuildVersionChecker.Update();
	}

	/// <summary>
	/// Each option delegate is called with pressed set when its button is hit, and it must assign
	/// buttonText on every call. The first three build the label before toggling, so the new state
	/// shows from the next call on; the rest toggle first.
	/// </summary>
	private void AddDebugMenus()
	{
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				buttonText = "UI Update " + (uiUpdateEnabled ? "ON" : "OFF");
				if (pressed)
				{
					uiUpdateEnabled = !uiUpdateEnabled;
				}
			}, "Performance");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				buttonText = "Game Update " + (gameUpdateEnabled ? "ON" : "OFF");
				if (pressed)
				{
					gameUpdateEnabled = !gameUpdateEnabled;
				}
			}, "Performance");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				buttonText = "Late Update " + (lateUpdateEnabled ? "ON" : "OFF");
				if (pressed)
				{
					lateUpdateEnabled = !lateUpdateEnabled;
				}
			}, "Performance");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				// Spot shadows count as on when the key is unset, because both reads default to 1.
				buttonText = "Spot Shadows " + (PlayerPrefs.GetInt("spotShadows", 1) == 1 ? "ON" : "OFF");
				if (pressed)
				{
					PlayerPrefs.SetInt("spotShadows", PlayerPrefs.GetInt("spotShadows", 1) == 1 ? 0 : 1);
				}
			}, "Performance");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PersistentData.GetInt("UI.InteractionPriority", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PersistentData.SetInt("UI.InteractionPriority", enabled ? 1 : 0);
				}
				
				buttonText = "Show Int.Prrty " + (enabled ? "On" : "Off");
			}, "UI");

		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				if(pressed)
				{
					Map.zoom = 1f;
				}
				buttonText = "Reset Zoom";
			}, "Game");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				if(pressed)
				{
					Map.zoom = 0.5f;
				}
				buttonText = "1/2 Zoom";
			}, "Game");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				if(pressed)
				{
					offlineMode = !offlineMode;
				}
				buttonText = "Offline mode " + (offlineMode ? "On" : "Off");
			}, "Game");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.UnitPositions", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.UnitPositions", enabled ? 1 : 0);
				}
				
				buttonText = "Unit Pos " + (enabled ? "On" : "Off");
			}, "DebugRender");
		
		// Changes only which connection class Start creates, so it applies on the next launch.
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DE.RecordStressTest", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DE.RecordStressTest", enabled ? 1 : 0);
				}
				
				buttonText = "Record Stress\nTest Template\n" + (enabled ? "On" : "Off");
			}, "Game");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.DataTransfer", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.DataTransfer", enabled ? 1 : 0);
				}
				
				buttonText = "DataTransfer " + (enabled ? "On" : "Off");
			}, "Debug");

		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.StructurePositions", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.StructurePositions", enabled ? 1 : 0);
				}
				
				buttonText = "Strct.Pos " + (enabled ? "On" : "Off");
			}, "DebugRender");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.CameraInfo", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.CameraInfo", enabled ? 1 : 0);
				}
				
				buttonText = "Camera Info " + (enabled ? "On" : "Off");
			}, "DebugRender");

		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.GridMarkers", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.GridMarkers", enabled ? 1 : 0);
				}
				
				buttonText = "GridMarkers " + (enabled ? "On" : "Off");
			}, "DebugRender");
		
		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.Touches", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.Touches", enabled ? 1 : 0);
				}
				
				buttonText = "Touches " + (enabled ? "On" : "Off");
			}, "DebugRender");

		DebugMenu.AddMenuOption(delegate(out string buttonText, bool pressed, ref string text)
			{
				bool enabled = PlayerPrefs.GetInt("DebugRender.Ranges", 0) == 1;
				if(pressed)
				{
					enabled = !enabled;
					PlayerPrefs.SetInt("DebugRender.Ranges", enabled ? 1 : 0);
				}
				
				buttonText = "Structure Ranges\n" + (enabled ? "On" : "Off");
			}, "DebugRender");

		DEClientBindings.AddDebugMenuOptions();
	}
	
	/// <summary>
	/// Deactivates the current screen, then pumps the connection in a blocking loop until its queue
	/// is empty or the session is no longer established, so queued requests go out before Finalise.
	/// The audio callback set in Start is cleared here.
	/// </summary>
	void OnApplicationQuit()
	{
		if(currentScreen != null)
		{
			currentScreen.OnDeactivate();
		}

		if(serverConnection != null)
		{
			while(serverConnection.queueSize > 0 && serverConnection.SessionEstablished())
			{
				serverConnection.Update();
			}
			serverConnection.Finalise();
		}

		GameInAppPurchaseManager.Shutdown();

		SpriteAnimPlayer.playAudioClipFunc = null;

		Analytics.Shutdown();
	}

	/// <summary>
	/// Draws only fixed-Rect labels, in keeping with useGUILayout being off. The data-transfer
	/// label reads byte counters from the connection's client session. The camera-info block
	/// appears only once Map.mapRoot exists and draws a 2-pixel button at the screen centre as a
	/// marker.
	/// </summary>
	void OnGUI()
	{
		Profiler.StartSection("OnGUI");
		if(currentScreen != null)
		{
			currentScreen.OnGUI();
		}

		AudioManager.OnGuiDebug();

		if (PlayerPrefs.GetInt("DebugMenu", 0) == 1)
		{
			DebugMenu.GuiUpdate();
		}

		if(PersistentData.GetInt("UI.InteractionPriority", 0) == 1)
		{
			GUI.Label(new Rect(0, 0, 100, 100), "Int Prrty=" + uiRoot.currentInteractionPriority);
		}

		if (PlayerPrefs.GetInt("DebugRender.DataTransfer") == 1)
		{
			GUI.Label(new Rect(Screen.width - 100, Screen.height - 200, 100, 100), "recv=" + serverConnection.GetClientSession().bytesReceived + "\n" + "sent=" + serverConnection.GetClientSession().bytesSent);
		}

		if (PlayerPrefs.GetInt("DebugRender.CameraInfo") == 1)
		{
			if (Map.mapRoot != null)
			{
				float zoom = Map.zoom;
				GUI.Label(new Rect(Screen.width - 200, Screen.height - 200, 200, 100), "focus=" + Map.GetCameraWorldPos() + "\nzoom=" + zoom + "\nzoomToTiles=" + Map.zoomToTiles);
				GUI.Button(new Rect(Screen.width / 2 - 1, Screen.height / 2 - 1, 2, 2), string.Empty);
			}
		}

		Profiler.EndSection();
	}

	/// <summary>
	/// Returns the first registered screen that is a T or derives from it, or null if none is. If
	/// several match, which one comes back depends on dictionary enumeration order.
	/// </summary>
	static public T GetScreen<T>() where T : GameScreen
	{
		foreach(KeyValuePair<GameScreenId, GameScreen> s in gameScreens)
		{
			T asType = s.Value as T;
			if(asType != null)
			{
				return asType;
			}
		}
		return null;
	}

	/// <summary>
	/// Texture and sprite caches are cleared before the current screen handles the change, and
	/// UI0Atlas and UI1Atlas are registered again afterwards.
	/// </summary>
	private void AtlasChanged(string atlasPath)
	{
		TextureAtlasCache.Reset();
		SpriteAnimData.ResetCache();
		if (Game.currentScreen != null)
		{
			Game.currentScreen.AtlasChanged(atlasPath);
		}

		UISystem.RegisterAtlas("Atlases/UI/UI0Atlas", "UI0Atlas");
		UISystem.RegisterAtlas("Atlases/UI/UI1Atlas", "UI1Atlas");
	}

	public static bool UserBelongsToAGroup()
	{
		// Requires SetLastKnownHomeTown to have been called first; a negative groupId means no
		// group.
		return lastKnownHomeTown.groupId >= 0;
	}

	/// <summary>
	/// Returns a unique ID for the current hardware. This ID could be created by the game (mobile) or read from
	/// hardware (iOS).
	/// 
	/// If read from hardware it will be the value passed to the server along with tickets, so it may be used for issues
	/// determining a player's ID.
	/// </summary>
	/// <returns>The device identifier.</returns>
	public static string GetDeviceIdentifier()
	{
		string deviceIdentifier = null;

		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			deviceIdentifier = __GetIFA();
		}
		else
		{
			deviceIdentifier = SystemInfo.deviceUniqueIdentifier;
		}

		if (deviceIdentifier == null)
		{
			// The stored fallback is regenerated when it is missing or shorter than 10 characters.
			// A new GUID string is 36 characters, so once written it is reused on later calls.
			if (!PlayerPrefs.HasKey("DarkDeviceId") || PlayerPrefs.GetString("DarkDeviceId") == null || PlayerPrefs.GetString("DarkDeviceId").Length < 10)
			{				
				PlayerPrefs.SetString("DarkDeviceId", Guid.NewGuid().ToString());
			}
			
			deviceIdentifier = PlayerPrefs.GetString("DarkDeviceId");
		}

		// Add extra hardware device info - On Android the device ID will remain the same if the APK is re-installed
		// which is also not a devFromScratch type of behaviour.
		string hwDeviceInfo = string.Empty;

		if (SystemInfo.deviceName != null && SystemInfo.deviceName.Length > 0)
		{
			hwDeviceInfo += SystemInfo.deviceName;
		}

		if (SystemInfo.deviceModel != null && SystemInfo.deviceModel.Length > 0)
		{
			hwDeviceInfo += SystemInfo.deviceModel;
		}

		hwDeviceInfo += SystemInfo.deviceType.ToString();

		// The result is the base id, an underscore and the hash of device name, model and type in
		// hex; for example, base id "abc" with hash 255 gives "abc_ff".
		deviceIdentifier += "_" + hwDeviceInfo.GetHashCode().ToString("x");
		return deviceIdentifier;
	}
}
