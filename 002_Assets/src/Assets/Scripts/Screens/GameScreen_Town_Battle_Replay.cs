/*
 * Plays back a recorded battle. The static GoTo methods request a replay through the loading
 * screen, and Restart rebuilds both worlds, runs the recorded pre-battle updates and adds the
 * replay UI. Each frame, Update steps the world replaySpeed times and feeds it the commands stored
 * under cycle-and-index keys. Playback stops at the cycle limit, at the recorded last cycle or
 * when every structure is destroyed.
 */
using UnityEngine;
using Profiler = Priralin.Profiler;

public class GameScreen_Town_Battle_Replay : GameScreen_Town_Battle
{
	public int replaySpeed = 1;
	public DEBattleSummary battleSummary;		// last replay summary for when a battle is reloaded

	public int currentCycle;

	private DEObjectData battleData;

	public static bool instantAttackMode = false;

	/// <summary>
	/// Fetches the last replay for a town; attackMade decides whether townId is sent as the
	/// attacker or as the target.
	/// </summary>
	public static void GoTo(int townId, bool attackMade)
	{
		GameScreen_Load.nextScreenId = GameScreenId.Town_BattleReplay;
		GameScreen_Load.serverRequest = new DEServerRequest();
		GameScreen_Load.serverRequest.SetString("action", "retrieve_last_replay");
		if (attackMade)
		{
			GameScreen_Load.serverRequest.SetInt("attackerId", townId);
		}
		else
		{
			GameScreen_Load.serverRequest.SetInt("targetId", townId);
		}
		Game.ActivateScreen(GameScreenId.Load);
		instantAttackMode = false;
	}

	public static void GoTo(int battleId)
	{
		GameScreen_Load.nextScreenId = GameScreenId.Town_BattleReplay;
		GameScreen_Load.serverRequest = new DEServerRequest();
		GameScreen_Load.serverRequest.SetString("action", "retrieve_replay");
		GameScreen_Load.serverRequest.SetInt("battleId", battleId);
		Game.ActivateScreen(GameScreenId.Load);
		instantAttackMode = false;
	}

	/// <summary>
	/// instantAttackMode must be set after GoTo, which clears it. Restart reads the flag later to
	/// show the reduced UI.
	/// </summary>
	public static void GoTo_InstantAttack(int battleId)
	{
		GoTo(battleId);
		instantAttackMode = true;
	}

	public override void OnActivate()
	{
		base.OnActivate();
		
		Restart();

		Analytics.LogScreen("Replay");
	}

	public void Restart()
	{
		currentCycle = 0;

		attackerWorld	= DEGameState.FromData(GameScreen_Load.loadedData.GetData("attackerData"));
		world					= DEGameState.FromData(GameScreen_Load.loadedData.GetData("targetData"));

		battleData							= GameScreen_Load.loadedData.GetData("battleData");

		DEBattleSimulator.DoPreBattleUpdates(world, battleData);

		battleSummary						= DEBattleSummary.FromData(battleData.GetData("battleSummary"));
		if (battleSummary == null)
		{
			DEDebug.LogError("battleSummary is null!!");
		}

		if (!instantAttackMode)
		{
			uiGroupManager.Add(
				new UIGroup_HomeButton(() => !UIGroupState.hasBattleEnded)
			);
			uiGroupManager.Add(new UIGroup_ReplaySpeed());
			uiGroupManager.Add(new UIGroup_ReplaySummary(true));
		}
		else
		{
			uiGroupManager.Add(new UIGroup_ReplaySummary(false));
		}
		uiGroupManager.Add(new UIGroup_BattleTimer_Replay(this));
		uiGroupManager.Add(new UIGroup_ResourceMeters_NoRunes());
		uiGroupManager.Add(new UIGroup_PlayerVSInfo());

		replaySpeed = 1;
		AudioManager.Play("music_battle");

		world.attacker = attackerWorld;
	}
	
	public override void OnDeactivate()
	{
		battleData = null;
		
		currentCycle = 0;
		
		base.OnDeactivate();
	}
	
	/// <summary>
	/// At replaySpeed 3, up to three cycles run per frame, stopping early if the battle ends. Each
	/// cycle reads commands such as "42_0", "42_1" and so on until a key is missing, so a gap in
	/// the indexes skips the rest of that cycle.
	/// </summary>
	public override void Update()
	{
		base.Update();

		if (!HasBattleEnded())
		{
			for (int i = replaySpeed; i > 0 && !HasBattleEnded(); --i)
			{
				Profiler.StartSection("world.Update()");
				world.Update();
				Profiler.EndSection();

				// process commands
				int n = 0;
				DEObjectData command = battleData.GetData(currentCycle + "_" + n);
				while (command != null)
				{
					if (!world.ProcessMessage(command))
					{
						Debug.LogError("Failed processing replay command: " + command.ToString());
					}
					
					n++;
					command = battleData.GetData(currentCycle + "_" + n);
				}
				

				currentCycle++;
			}

			Input_MapNavigation.Update();

			UIGroupState.hasBattleEnded = false;
		}
		else
		{
			UIGroupState.hasBattleEnded = true;
		}

		DEChatClientManager.Update();
	}

	/// <summary>
	/// Playback ends at the 10800-cycle limit, at the lastCycle recorded in the summary, or when
	/// every structure is destroyed.
	/// </summary>
	public override bool HasBattleEnded()
	{
		bool time = currentCycle >= 10800;
		bool lastCycle = currentCycle >= battleSummary.lastCycle;
		bool destroyedStructures = world.CalcPercentageOfDestroyedStructures() >= 1;
		return time || lastCycle || destroyedStructures;
	}
}
