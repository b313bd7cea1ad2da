/*
 * Runs the attacking side of a town battle. Static entry points check shields, army size and
 * crystal cost, then fill a load request so the loading screen opens this screen with the server's
 * battle data. Once the screen is active, each frame runs the pre-battle countdown, the live
 * battle or the ended state, chosen by battleStarted and HasBattleEnded. Each deploy or retreat is
 * applied to the local world first, then queued in messageQueue under a cycle-and-index key, and
 * the first accepted command starts the battle. When the battle ends, or the screen is left after
 * it started, a final summary is queued once and the queue is flushed.
 */
using System;
using System.Collections.Generic;
using Priralin;
using UnityEngine;
using Debug = UnityEngine.Debug;
using PlayerPrefs = UnityEngine.PlayerPrefs;


public partial class GameScreen_Town_Battle_Attack : GameScreen_Town_Battle
{
	/// <summary>
	/// Shared outgoing queue of battle commands for the active attack. It is created in OnActivate
	/// and set to null in OnDeactivate, so the other uses check it for null first.
	/// </summary>
	public static DECommandQueue messageQueue;
	/// <summary>
	/// Set by StartAttack before loading and read in OnActivate to decide whether to add the
	/// next-town button. It is true only for non-revenge attacks and false for direct battles.
	/// </summary>
	public static bool displayNextButton = false;
	const string deployableAreaControlId = "deployableArea";

	public int battleId = -1;
	/// <summary>
	/// Cycle of the last queued command. Together with commandsIssuedInCurrentCyle it builds the
	/// per-cycle keys in ProcessAndAddToQueue.
	/// </summary>
	protected int lastCycleCommandSent  = -1;

	public UnitQuantity selectedUnitType;
	
	public int currentCycle { 
		get 
		{
			return _currentCycle;
		}
	}

	public bool				battleEndedStateSet;
	protected bool			sentBattleEndedMessage;
	protected bool 			battleStarted;
	public 	  float 			timeToStartBattle;		// time before battle will get underway - 31 seconds

	protected  int				_currentCycle;
	/// <summary>
	/// Frames counted during the countdown. The count is sent to the server with the first accepted
	/// command.
	/// </summary>
	private   int 				preBattleUpdates;

	private UIControl_DrawCall deployableArea;
	/// <summary>
	/// Cycle at which nothing was left to deploy and no unit was attacking, or -1 while that is not
	/// the case. HasBattleEnded uses it to wait before ending.
	/// </summary>
	int HasBattleEnded_Cycle = -1;

	/// <summary>
	/// Index of the next command within lastCycleCommandSent. It is reset whenever the cycle
	/// changes.
	/// </summary>
	protected int commandsIssuedInCurrentCyle;

	public bool gamePaused = false;

	/// <summary>
	/// If the player's town is shielded, this first asks to confirm removing the shield. For a real
	/// target it then asks the server whether the target is shielded; a negative targetId skips
	/// that check. The small-army warning, for three or fewer available units, only appears when
	/// coming from the home screen.
	/// </summary>
	public static void GoTo(int targetId = -1, int revengeBattleId = -1, string targetPlayerName = null)
	{
		PromptForShieldRemovalIfNecessary(() =>
		{
			AttackDelegate action = () =>
			{
				if (Game.lastKnownHomeTown.ListAvailableUnits(true).Count <= 3 && Game.currentScreen is GameScreen_Town_Home)
				{
					PopupWindows.DisplayConfirmPopUp(UIText.Get("warning"),
													 UIText.Get("your_army_is_small_confirm_attack"),
													 delegate { StartAttack(targetId, revengeBattleId); },
													 60, 60, "okay_exclamation");
				}
				else
				{
					StartAttack(targetId, revengeBattleId);
				}
			};

			if (targetId < 0)
			{
				action();
			}
			else
			{
				ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName, action);
			}
		});
	}

	private static void StartAttack(int targetId, int revengeBattleId)
	{
		// The attacking town id comes from stored prefs, or 0 if none is stored.
		int attacker = PlayerPrefs.GetInt("HomeTownID", 0);

		GameScreen_Load.nextScreenId = GameScreenId.Town_Battle;
		GameScreen_Load.serverRequest = new DEServerRequest();
		// -1 means a normal attack; any other value revenges that battle and is also sent as
		// battleId.
		if (revengeBattleId == -1)
		{
			GameScreen_Load.serverRequest.SetString("action", "new_battle");
		}
		else
		{
			GameScreen_Load.serverRequest.SetString("action", "battle_revenge");
		}
		GameScreen_Load.serverRequest.SetInt("attackerId", attacker);
		GameScreen_Load.serverRequest.SetInt("targetId", targetId);
		GameScreen_Load.serverRequest.SetInt("battleId", revengeBattleId);
		displayNextButton = revengeBattleId < 0;
		Game.ActivateScreen(GameScreenId.Load);
	}
	
	/// <summary>
	/// Runs action at once when the home town has no shield time left; otherwise it runs from the
	/// confirm popup's delegate.
	/// </summary>
	private static void PromptForShieldRemovalIfNecessary(AttackDelegate action)
	{
		if (Game.lastKnownHomeTown.shieldTimeLeft.TotalMinutes > 0)
		{
			PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
											 
											 UIText.Get("protection_removal_confirm"),
											 delegate { action(); },
											 60, 60, "okay_exclamation");
		}
		else
		{
			action();
		}
	}


	/// <summary>
	/// Starts a direct attack against a known target, paid in runes. It logs and stops if
	/// attackingWorld is null, and reports a message if there are no available units. Three or
	/// fewer units ask for confirmation first.
	/// </summary>
	public static void GoTo_DirectAttack(DEGameState attackingWorld, int targetId, int targetsPoints, string targetPlayerName)
	{
		PromptForShieldRemovalIfNecessary(() =>
		{
			if (attackingWorld == null)
			{
				DEDebug.LogError("attackingWorld is null");
				return;
			}

			if (attackingWorld.ListAvailableUnits(true).Count == 0)
			{
				UserMessages.Report(UIText.Get("you_need_an_army"));
				return;
			}

			if (attackingWorld.ListAvailableUnits(true).Count <= 3)
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("warning"),
												 UIText.Get("your_army_is_small_confirm_attack"),
	                                             delegate { StartDirectBattle(attackingWorld, targetId, targetsPoints, targetPlayerName); },
												 60, 60, "okay_exclamation");
			}
			else
			{
				StartDirectBattle(attackingWorld, targetId, targetsPoints, targetPlayerName);
			}
		});
	}

	private static void StartDirectBattle(DEGameState attackingWorld, int targetId, int targetsPoints, string targetPlayerName)
	{
		// Cost depends on the target's points, and a shortfall popup shows the difference. For
		// example, a cost of 50 with 30 runes asks for 20 more.
		int cost = attackingWorld.ComputeCostToAttackPlayerWithPoints(targetsPoints);
		if (attackingWorld.runes < cost)
		{
			PopupWindows.DisplayNeedMoreCrystalsPopUp(cost - attackingWorld.runes);
			return;
		}
		
		// Runes are deducted only after the server reports the target as unshielded, so a shielded
		// target costs nothing.
		ProceedWithActionIfGameStateUnshielded(targetId, targetPlayerName, () =>
		{
			attackingWorld.DeductRunes(cost);
			int attacker = PlayerPrefs.GetInt("HomeTownID", 0);

			GameScreen_Load.nextScreenId = GameScreenId.Town_Battle;
			GameScreen_Load.serverRequest = new DEServerRequest();
			GameScreen_Load.serverRequest.SetString("action", "battle_direct");
			GameScreen_Load.serverRequest.SetInt("attackerId", attacker);
			GameScreen_Load.serverRequest.SetInt("targetId", targetId);
			displayNextButton = false;
			Game.ActivateScreen(GameScreenId.Load);
		});
	}

	/// <summary>
	/// Asks the server whether gameStateId has an active shield and runs action from the response
	/// callback, so action runs later, not when this returns. A null response is logged and
	/// dropped. A shielded target shows the player's name and the remaining shield time, and the
	/// popup's confirm does nothing.
	/// </summary>
	private static void ProceedWithActionIfGameStateUnshielded(
		int gameStateId,
		string playerName,
		AttackDelegate action
	){
		DEServerRequest shieldCheck = new DEServerRequest();
		shieldCheck.SetString("action", "gamestate_has_active_shield");
		shieldCheck.SetInt("gameStateId", gameStateId);
		shieldCheck.SetResponseCallback((responseData) => {
			if (responseData == null)
			{
				DEDebug.LogError("null response");
				return;
			}
			if (!responseData.GetBool("hasShield"))
			{
				action();
			}
			else
			{
				PopupWindows.DisplayConfirmPopUp(UIText.Get("info"),
				                                 UIText.Get("player_protected", playerName,
				    RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(
				    responseData.GetTimeSpan("shieldLeft"), true)
				),
				                                 delegate { },
				                                 60, 60, "okay_exclamation");
			}
		});

		Game.serverConnection.Enqueue(shieldCheck);
	}

	private delegate void AttackDelegate();

	#region Common

	/// <summary>
	/// Builds the battle from the load response. The target and attacker worlds are rebuilt from
	/// data, and the attacker's units become the deployable pool. If the server found no valid
	/// target, the screen goes straight home. The command queue is tagged with this battleId, so
	/// each queued command is tied to this battle.
	/// </summary>
	public override void OnActivate()
	{
		bool noValidTarget = GameScreen_Load.loadedData.GetBool ("noValidTarget", false);
		if (noValidTarget)
		{
			GameScreen_Town_Home.GoTo();
			return;
		}


		battleId = GameScreen_Load.loadedData.GetInt("battleId");
		world = DEGameState.FromData(GameScreen_Load.loadedData.GetData("targetWorld"));
		if (!world.battleMode)
		{
			Debug.LogError("World not in battle mode!");
		}

		attackerWorld = DEGameState.FromData(GameScreen_Load.loadedData.GetData("attackerWorld"));
		if (attackerWorld == null)
		{
			Debug.LogError("Invalid attackerWorld");
		}
		attackerWorld.ProcessAddAndRemoveLists();
		world.attacker = attackerWorld; // to support combat achievements

		// GetAvailableUnits later looks entries up in this pool by a type-and-level key.
		_availableUnits = UnitQuantity.MakeAvailableUnitsList(attackerWorld, true);
		
		battleEndedStateSet = false;
		
		// base.OnActivate runs after world and attackerWorld are set, so it sees both.
		base.OnActivate();

		messageQueue = new DECommandQueue();
		messageQueue.SetField("action", "battle_commands");
		messageQueue.SetField("battleId", battleId.ToString());
		messageQueue.messageTimer = 4.0f;	// one message every 4 seconds

		uiGroupManager.Add(new UIGroup_BattleEndButton());
		uiGroupManager.Add(new UIGroup_BattleUnitsPanel());
		if (displayNextButton)
		{
			uiGroupManager.Add(new UIGroup_BattleNextTown());
		}
		uiGroupManager.Add(new UIGroup_UserMessages());
		uiGroupManager.Add(new UIGroup_BattleSummary());
		uiGroupManager.Add(new UIGroup_BattleTimer_Battle(this));
		uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
		uiGroupManager.Add(new UIGroup_PlayerVSInfo());

		_currentCycle				= 0;
		battleStarted				= false;
		sentBattleEndedMessage		= false;

		timeToStartBattle			= 31;			// 31 second delay before battle starts

		if (!DE.isGC) AudioManager.Play("music_battle");
		
		// increment current cycle so the check the first time through works
		lastCycleCommandSent		= -1;
		commandsIssuedInCurrentCyle = 0;

		CreateDeployableAreaControl();

		Analytics.LogScreen("Town Battle Attack");
	}

	/// <summary>
	/// Prepares, but does not yet show, the overlay of where units may be deployed;
	/// DisplayDeployableArea adds it to the map when a drop is refused. The control gets unique
	/// info with a fixed id so the map can find it later.
	/// </summary>
	protected void CreateDeployableAreaControl()
	{
		world.ProcessAddAndRemoveLists();
		deployableArea = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
		deployableArea.MakeInfoUnique().id = deployableAreaControlId;
		UIControlHandler_DeployableArea deployHandler = new UIControlHandler_DeployableArea(world);
		deployableArea.AddHandler(deployHandler);
		deployHandler.Setup();
	}

	/// <summary>
	/// A battle that started still gets its summary queued before the final flush, so leaving
	/// mid-battle reports the result; SendBattleEndedMessage does nothing if the summary was
	/// already sent. The attacker world is then shut down and the per-battle references cleared.
	/// </summary>
	public override void OnDeactivate()
	{
		if (messageQueue != null)
		{
			if (battleStarted)
			{
				SendBattleEndedMessage();
			}

			messageQueue.Flush();

			messageQueue = null;
		}

		if (attackerWorld != null)
		{
			attackerWorld.Shutdown();
			attackerWorld = null;
		}

		selectedUnitType = null;
		_availableUnits = null;
		deployableArea = null;

		base.OnDeactivate();
	}

	protected Dictionary<string, UnitQuantity> _availableUnits;
	public Dictionary<string, UnitQuantity> availableUnits
	{
		get
		{
			return _availableUnits;
		}
	}

	/// <summary>
	/// Sum of remaining units across all types, which is 0 once every unit is deployed.
	/// </summary>
	private int CountAvailableUnits()
	{
		int total = 0;
		foreach(var units in availableUnits)
		{
			total += units.Value.current;
		}
		return total;
	}

	/// <summary>
	/// The battle ends on any of three conditions: nothing left to deploy and no attacking units
	/// for over 100 cycles, cycle 10800 reached, or a retreat with no attacking units left. For
	/// example, if the last unit dies at cycle 500 with nothing left to deploy,
	/// HasBattleEnded_Cycle becomes 500 and the battle ends from cycle 601. Any deployable unit or
	/// living attacker resets the wait. Calling this twice in one frame, as Update does, gives the
	/// same result, because the start cycle is only set while it is -1.
	/// </summary>
	public override bool HasBattleEnded()
	{
		int unitsAvailable = CountAvailableUnits();

		if (unitsAvailable == 0)
		{
			// check if the units are still attacking
			if (world.HasAttackingUnits())
			{
				// have units - battle is ongoing
				HasBattleEnded_Cycle = -1;
			}
			else
			{
				// battle has run to conclusion or given up
				if (HasBattleEnded_Cycle == -1)
				{
					HasBattleEnded_Cycle = _currentCycle;
				}
			}
		}
		else
		{
			HasBattleEnded_Cycle = -1;
		}

		bool noAttackingUnitsForAWhile =
		unitsAvailable == 0 &&
			!world.HasAttackingUnits() &&
				HasBattleEnded_Cycle != -1 &&
					_currentCycle - HasBattleEnded_Cycle > 100;

		return
			// interminable stalemate - e.g. all attacking structures hidden
			(
				// no units or no attacking units for a while...
				noAttackingUnitsForAWhile
			)
			// run out of time
			|| 
			(
				currentCycle >= 10800
			) 
			// attack by bots utterly failed
			|| 
			(
				world.retreatStarted
				&& 
				!world.HasAttackingUnits()
			)
		;
	}

	public override bool HasBattleStarted()
	{
		return battleStarted;
	}

	/// <summary>
	/// Flushes queued commands when the app pauses, and checks whether a reload is needed when it
	/// resumes.
	/// </summary>
	public override void OnApplicationPause(bool start)
	{
		if (start && messageQueue != null)
		{
			messageQueue.Flush();
		}

		if (!start)
		{
			GameRegainedFocusDoReloadIfNecessary ();
		}
	}
	
	/// <summary>
	/// battleStarted becomes true only when the first command is accepted, so until then the screen
	/// stays in the countdown whatever HasBattleEnded returns.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if (!battleStarted)
		{
			UIGroupState.hasBattleEnded = false;
			Update_BattleCountdown();
		}
		else if (	battleStarted 
		         && !HasBattleEnded()
		)
		{
			UIGroupState.hasBattleEnded = false;
			Update_Battle();
		}
		else if (HasBattleEnded())
		{
			UIGroupState.hasBattleEnded = true;
			Update_BattleEnded();
		}
	}

	#endregion

	#region Battle

	/// <summary>
	/// Runs the world before anything is deployed. The cycle is not advanced here, so commands
	/// issued during the countdown are keyed to cycle 0.
	/// </summary>
	void Update_BattleCountdown()
	{
		if (!gamePaused)
		{
			world.Update(); // will wait for launch boxes to be armed before proceeding
		}
		else
		{
			world.ProcessAddAndRemoveLists();
		}

		preBattleUpdates++;

		// update any NPCs until the battle starts
		world.UpdateNPCs();

		// wait a delay before the battle really starts, in case the opposing player just deployed their forces
		timeToStartBattle -= Time.deltaTime;
		// If nothing is deployed within timeToStartBattle seconds, the screen returns home.
		if (timeToStartBattle <= 0)
		{
			GameScreen_Town_Home.GoTo();
		}

		// Input is ignored while any UI control is in use or a full-screen UI is open.
		if (!UIHandler_AnyInteraction.check
		    && !UIGroupState.fullScreenUIOpen)
		{
			UpdateInput();
		}
	}

	/// <summary>
	/// Advances one cycle per frame: the world steps unless paused, the cycle advances, input may
	/// queue commands for the new cycle, and the queue may send.
	/// </summary>
	void Update_Battle()
	{
		if (!gamePaused)
		{
			world.Update(); // will wait for launch boxes to be armed before proceeding
		}
		else
		{
			world.ProcessAddAndRemoveLists();
		}

		_currentCycle++;

		if (!UIHandler_AnyInteraction.check
		    && !UIGroupState.fullScreenUIOpen)
		{
			UpdateInput();
		}

		if (messageQueue != null)
		{
			messageQueue.Update();
		}


		// Destroying every structure ends the battle at once by jumping the cycle to the time
		// limit.
		if (world.CalcPercentageOfDestroyedStructures() >= 1.0f)
		{
			EndBattle();
		}
	}
	
	/// <summary>
	/// Keeps the world and the queue running after the end, so the kill and summary messages are
	/// applied and sent.
	/// </summary>
	void Update_BattleEnded()
	{
		_currentCycle++;

		if (DE.isGC && !battleEndedStateSet)
		{
			// the gamecenter app does not get a 'battle ended' message - it can only process messages of the incoming
			// battle, not the outgoing battle. So we must detect ourselves that the battle has ended here.

			world.SetUnitsBattleEndedState();
			battleEndedStateSet = true;
		}

		if (!gamePaused)
		{
			world.Update();
		}
		else
		{
			world.ProcessAddAndRemoveLists();
		}

		if (!sentBattleEndedMessage)
		{
			// one update before killing the troops and structures, pass the message
			SendBattleEndedMessage();
		}

		if (messageQueue != null)
		{
			messageQueue.Update();
		}
	}

	/// <summary>
	/// Applies a command to the local world and queues it for the server only if the world accepts
	/// it. The first accepted command also queues the preBattleUpdates count and marks the battle
	/// as started. Commands are keyed by cycle and by index within that cycle; for example, the
	/// third command in cycle 42 goes under "42_2", the same form the replay screen reads back.
	/// Null or rejected messages return false and nothing is queued.
	/// </summary>
	private bool ProcessAndAddToQueue(DEObjectData message)
	{
		if (message == null)
		{
			return false;
		}
		
		// process the message locally
		if(!world.ProcessMessage(message))
			return false;

		if (!battleStarted)
		{
			// add an initial preBattleUpdates command
			DEObjectData preBattleUpdatesMessage = new DEObjectData();
			preBattleUpdatesMessage.SetInt("preBattleUpdates", preBattleUpdates);
			if (messageQueue != null)
			{
				messageQueue.Add(preBattleUpdatesMessage);
			}

			battleStarted = true;
			// start music for attacker because we just started the battle sequence
			if (DE.isGC) AudioManager.Play("music_battle");

		}

		if (lastCycleCommandSent != currentCycle)
		{
			lastCycleCommandSent = currentCycle;
			commandsIssuedInCurrentCyle = 0;
		}

		// wrap it in a parent message
		DEObjectData parentMessage = new DEObjectData();
		parentMessage.SetData(lastCycleCommandSent.ToString()+"_"+commandsIssuedInCurrentCyle.ToString(), message);

		parentMessage.SetInt("lastCycleCommandSent", lastCycleCommandSent);
		// add to the queue to send later
		if (messageQueue != null)
		{
			messageQueue.Add(parentMessage);
		}

		commandsIssuedInCurrentCyle++;
		return true;
	}

	#endregion

	#region Input
	void UpdateInput()
	{
		// only become active if a unit has been selected from the units panel and the right click button has been pressed
		if (!UpdateInput_DeployTroops())
		{
			Input_MapNavigation.Update();
		}
	}

	/// <summary>
	/// Deploy input state: where the press began and how long it has been held. Holding past 0.4
	/// seconds starts repeated deploys every 0.15 seconds.
	/// </summary>
	Vector3 UpdateInput_mouseStart = Vector3.zero;
	const float UpdateInput_autoRepeatStartsAt = 0.4f;
	const float UpdateInput_autoRepeatInterval = 0.15f;
	float UpdateInput_autoRepeatTimer;

	/// <summary>
	/// Returns true when it handled the input, which stops map navigation for that frame. A press
	/// that moves less than 100 pixels (squared distance under 10000) deploys one unit on release,
	/// and a longer drag is left to map navigation unless auto-repeat has begun. While the button
	/// is held the timer grows; past 0.55 seconds it is set back to 0.4 and a unit is deployed at
	/// each touch or at the mouse, so the next one follows 0.15 seconds later.
	/// </summary>
	bool UpdateInput_DeployTroops()
	{
		if (selectedUnitType == null || selectedUnitType.Peek() == null) return false;
		
		if (Input.GetMouseButtonDown(0))
		{
			// mouse down
			UpdateInput_mouseStart = Input.mousePosition;

			return false;
		}
		else if (   (UpdateInput_mouseStart - Input.mousePosition).sqrMagnitude < 10000 
		         ||	
		         	(UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt)
		)
		{
			if (Input.GetMouseButtonUp(0))
			{
				// mouse up
				if (DeployUnit(
						selectedUnitType.Peek(), 
						Map.TouchPosToMap(Input.mousePosition)
						)
					
					)
				{
					UpdateInput_autoRepeatTimer = 0;
					return true;
				}
			}
			else if (Input.GetMouseButton(0)) 
			{
				// mouse is down and the units have not been deployed
				if (selectedUnitType != null)
				{
					// Stops repeating once this unit type has run out.
					UnitQuantity uq = GetAvailableUnits(selectedUnitType.Peek());
					if (uq == null || uq.current <= 0)
					{
						UpdateInput_autoRepeatTimer = 0;
						return false;
					}
					UpdateInput_autoRepeatTimer += Time.deltaTime;
					if (UpdateInput_autoRepeatTimer > UpdateInput_autoRepeatStartsAt + UpdateInput_autoRepeatInterval)
					{
						UpdateInput_autoRepeatTimer = UpdateInput_autoRepeatStartsAt;
						if (Input.touchCount > 0)
						{
							for (int i = 0; i < Input.touchCount; ++i)
							{
								Vector2 pos = Input.touches[i].position; 
								DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(pos));
							}
						}
						else {
							DeployUnit(selectedUnitType.Peek(), Map.TouchPosToMap(Input.mousePosition));
						}
					}
				}
			}
		}

		// Releasing the button resets auto-repeat, so the next press starts from zero.
		if (!Input.GetMouseButton(0))
		{
			UpdateInput_autoRepeatTimer = 0;
		}

		return UpdateInput_autoRepeatTimer >= UpdateInput_autoRepeatStartsAt;
	}

	/// <summary>
	/// Finds the pool entry for a unit type using a key of type id, "_level_" and level. It returns
	/// null when the pool is empty, when the type is null (after prompting the player) or when the
	/// key is missing.
	/// </summary>
	private UnitQuantity GetAvailableUnits(UnitDescriptor unitType)
	{
		if (_availableUnits == null || _availableUnits.Count <= 0) { return null; }

		if (unitType == null) 
		{
			UserMessages.ReportId("select_unit_type_to_deploy");
			return null; 
		}

		string unitTypeKey = unitType.objectTypeId + "_level_" + unitType.level;

		if (!_availableUnits.ContainsKey(unitTypeKey))
		{
			DEDebug.LogError("Unit type not available");
			return null;
		}

		UnitQuantity uq = _availableUnits[unitTypeKey];
		return uq;
	}

	/// <summary>
	/// Deploys the next unit of a type at a map position, and refuses all deploys once a retreat
	/// has started. Units whose data allows deploying anywhere skip the area check; others outside
	/// the allowed area show the overlay and play a sound. The unit leaves the pool before its
	/// create message is processed and is put back if processing fails, so pool counts stay in step
	/// with the world.
	/// </summary>
	bool DeployUnit(UnitDescriptor unitType, Vector2 worldPos)
	{
		if (world.retreatStarted) { return false; }

		UnitQuantity uq = GetAvailableUnits(unitType);
		if (uq == null || uq.current <= 0) { return false; }
		UnitDescriptor actualUnitDescriptor = uq.Peek();

		bool allowDrop = actualUnitDescriptor.Instantiate().spreadsheet.allowDeployAnywhere;

		if (!allowDrop)
		{
			bool canDeployHere = world.CanDeployUnitAt(worldPos); 
			if (!canDeployHere)
			{
				// no! - nothing to do
				DisplayDeployableArea();
				AudioManager.Play("ui_unit_cannot_deploy");
				return false;
			}
		}

		// ok, deploy the unit
		UnitDescriptor unit = uq.GetAndRemoveNext();

		DEObjectData message = new DEObjectData();
		message.SetString("id", "create");
		message.SetString("objectTypeId", unit.objectTypeId);
		message.SetInt("level", unit.level);
		message.SetVector2("pos", worldPos);
		message.SetBool("createEffect", true);
		message.SetInt("houseId", unit.houseId);	// allows construction to be able to pick a belt from this house's belt bag

		if (ProcessAndAddToQueue(message))
		{
			return true;
		}
		else
		{
			// cancel it
			uq.Add(unit);	// take the unit back
			return false;
		}
	}

	/// <summary>
	/// Renews the overlay's timer so it shows again. It adds the overlay to the map root only if no
	/// control with its id is already there, so repeated refusals do not add it twice.
	/// </summary>
	private void DisplayDeployableArea()
	{
		string vID = deployableAreaControlId;
		
		// make it appear quickly
		UIControlHandler_DeployableArea uiHandler = deployableArea.FindHandler<UIControlHandler_DeployableArea>();
		if (uiHandler != null)
		{
			uiHandler.RenewTimer();
		}

		if(Map.mapRoot.FindControl<UIControl_DrawCall>(vID) == null)
		{
			Map.mapRoot.Add(deployableArea);
		}
		
		UserMessages.ReportId("cant_deploy_here");
		
	}

	#endregion

	#region Retreat and End Battle Methods
	
	/// <summary>
	/// Setting the cycle to 10800 makes HasBattleEnded true through its time rule, so the next
	/// Update switches to the ended state.
	/// </summary>
	public void EndBattle()
	{
		// send battle summary again in case network message using OnApplicationQuit does not reach server
		SendBattleEndedMessage();

		// finish off the battle
		this._currentCycle = 10800;
	}

	/// <summary>
	/// retreatStarted is only set once the retreat command is accepted. After that DeployUnit
	/// refuses drops, and HasBattleEnded ends the battle when no attackers remain.
	/// </summary>
	public void Retreat()
	{
		DEObjectData retreatMessage = new DEObjectData();
		retreatMessage.SetString("id", "retreat");

		if (ProcessAndAddToQueue(retreatMessage))
		{
			world.retreatStarted = true;
		}
		else
		{
			DEDebug.LogError("Unable to process retreat message!");
		}
	}
	
	/// <summary>
	/// Queues the end of the battle once per battle, guarded by sentBattleEndedMessage. Unless
	/// DE.isGC is set and the attacker won, a killAttackingUnits command first goes through
	/// ProcessAndAddToQueue, so the summary is computed again after those units die. The summary
	/// records the last cycle, which the replay screen uses as its end point, and it is queued
	/// directly, without a cycle key.
	/// </summary>
	private void SendBattleEndedMessage()
	{
		if (!sentBattleEndedMessage)
		{
			DEObjectData message = null;

			DEBattleSummary summary = world.GetFinalBattleSummary(attackerWorld, battleId);
			bool attackingArmyWon = summary.attackerWon;
			if (!DE.isGC || !attackingArmyWon) // the game center app is a home pavillion that will lose it's attacking troops because the server thinks it's dead when the player is playing on another device
			{
				// enqueue a message to kill all attacker troops and structures to keep units and structures consistent
				message = new DEObjectData();
				message.SetString("id", "killAttackingUnits");
				
				if (!ProcessAndAddToQueue(message))
				{
					DEDebug.LogError("Unable to process killAttackingUnits message!");
				}
			}

			// recalculate battle summary in case the units were killed off
			summary = world.GetFinalBattleSummary(attackerWorld, battleId);

			summary.lastCycle = currentCycle;

			// enqueue the battle summary
			message = new DEObjectData();
			message.SetData("battleSummary", summary.ToData());
			if (messageQueue != null)
			{
				messageQueue.Add(message);
			}
			sentBattleEndedMessage = true;
		}
	}

	#endregion

	#region Query

	/// <summary>
	/// True once any unit type has a current count that differs from its max.
	/// </summary>
	public bool HaveUnitsBeenDeployed()
	{
		foreach(KeyValuePair<string, UnitQuantity> unit in availableUnits)
		{
			if (unit.Value.current != unit.Value.max)
			{
				return true;
			}
		}

		return false;
	}
	#endregion

	#region Attack Steps

	/// <summary>
	/// Checks attack currency first and the army second, reports the first failure to the player
	/// and returns false.
	/// </summary>
	public static bool AttackValidationWithMessages(DEGameState gameState)
	{
		if (!gameState.HasCurrencyForAttack())
		{
			UserMessages.Report(UIText.Get("you_need_lifeforce_to_attack", gameState.attackCurrencyCost.ToString()));
			return false;
		}

		if (gameState.ListAvailableUnits(true).Count == 0 )
		{
			UserMessages.ReportId("you_need_an_army");
			return false;
		}

		return true;
	}
	
	#endregion
}
