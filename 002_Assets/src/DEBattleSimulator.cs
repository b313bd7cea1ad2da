using UnityEngine;
using System;
using System.Threading;

public class DEBattleSimulator
{
	public const int maxBattleCycles = 10800; // cycles == 3 minutes (assumes 60fps)
	public const float timeoutSeconds = 10; // timeout to thread processing so the app can't just freeze

	private int battleId;
	private DEObjectData worldData;
	private DEObjectData battleData;
	private DEGameState attackingWorld;
	public DEGameState battleResult = null;
	public int lastCycle = 0;

	DEBattleSimulator(int battleId, DEObjectData worldData, DEObjectData battleData, DEGameState attackingWorld)
	{
		this.battleId = battleId;
		this.worldData = worldData;
		this.battleData = battleData;
		this.attackingWorld = attackingWorld;
	}


	public void DoSimulation()
	{

		try
		{
			battleResult = null;

			if (worldData == null || battleData == null)
			{
				DEDebug.LogError("BattleSimulator.Simulate() - invalid arguments.");
				return;
			}
			
			if (battleData.ContainsKey("lastCycleCommandSent") == false)
			{
				DEDebug.LogError("battleData doesn't contain lastCycleCommandSent");
				return ;
			}
			
			DEBattleSummary clientsBattleSummary = FindClientsBattleSummary(battleData);
			if (clientsBattleSummary == null)
			{
				DEDebug.LogWarning("Simulating a battle with clientsBattleSummary == null");
			}
			
			// create worldClone
			DEGameState tmpWorld = DEGameState.FromData(worldData);
			if (tmpWorld == null)
			{
				DEDebug.LogError("Failed restoring world from data: " + worldData.ToString());
				return;
			}		
			tmpWorld.attacker = attackingWorld;
			
			DoPreBattleUpdates(tmpWorld, battleData);

			int cycle = 0;
			int lastCycleCommandSent = battleData.GetInt("lastCycleCommandSent");
			for (int c=0; c<maxBattleCycles && (clientsBattleSummary==null || c<=clientsBattleSummary.lastCycle); c++)
			{
				tmpWorld.Update();
				
				// process commands that were created this cycle
				int iCommand=0;
				DEObjectData nextCommand = battleData.GetData(cycle + "_" + iCommand);
				while (nextCommand != null)
				{
					if (tmpWorld.ProcessMessage(nextCommand) == false)
					{
						DEDebug.LogError("Failed processing replay command: " + nextCommand.ToString());
					}
					iCommand++;
					nextCommand = battleData.GetData(cycle + "_" + iCommand);
				}
				
				// clientsBattleSummary is null when simulating locally triggered battles
				// the simulation of those is stopped after all commands were processed (because no more commands can arrive for those battles)
				// this also means that the last simulated cycle for those battles can have any number, while clientsBattleSummary.lastCycle
				// is always a multiple of 4.
				if (clientsBattleSummary == null && cycle >= lastCycleCommandSent && !tmpWorld.HasAttackingUnits())
				{
					DEDebug.Log("Stopping battle simulation as all attacking units died and no more commands are left to be processed.");
					break;					
				}

				cycle++;
			}
			
			if (clientsBattleSummary != null && clientsBattleSummary.VerboseCompareAgainstServersSummary(tmpWorld.GetFinalBattleSummary(attackingWorld, battleId)))
			{
				// battle results match!
				DEDebug.Log("Battle results match!");
			}
			
			battleResult = tmpWorld;
			lastCycle = cycle;
		} catch (Exception e)
		{
			DEDebug.LogError("Exception while simulating battleId=" + battleId + ": " + e.ToString() + "\nStacktrace: " + e.StackTrace);
			battleResult = null;
		}
	}
	
	public static DEBattleSummary FindClientsBattleSummary(DEObjectData battleData)
	{
		if (battleData == null)
		{
			DEDebug.LogError("commandList is null");
			return null;
		}
		
		DEObjectData battleSummaryData = battleData.GetData("battleSummary");
		if (battleSummaryData == null)
		{
			DEDebug.LogError("battleSummaryData is null");
			return null;
		}
		
		DEBattleSummary battleSummary = DEBattleSummary.FromData(battleSummaryData);
		if (battleSummary == null)
		{
			DEDebug.LogError("Unable to restore summary from data");
			return null;
		}
		
		return battleSummary;		
	}
	
	public static void DoPreBattleUpdates(DEGameState world, DEObjectData battleData)
	{
		int nPreBattleUpdates = battleData.GetInt("preBattleUpdates");
		while (nPreBattleUpdates-- > 0)
		{
			world.Update();
		}
	}

	public static DEGameState Simulate(int battleId, DEObjectData worldData, DEObjectData battleData, DEGameState attackingWorld, out int lastCycle)
	{
		DEBattleSimulator sim = new DEBattleSimulator(battleId, worldData, battleData, attackingWorld);
		var t = new Thread(sim.DoSimulation);
		t.Start();

		DateTime timeoutDate = DateTime.Now;
		while (t.IsAlive)
		{
			Thread.Sleep(1);
			// we timeout if the battle takes too long to be simulated.
			// this can happen if the server running the battle crashed 
			// while the battle was running (the battle events are sent every 4 cycles)
			if (DateTime.Now.Subtract(timeoutDate).TotalSeconds > timeoutSeconds)
			{
				t.Abort();
				DEDebug.LogError("Battle took longer than timeoutSeconds ("+timeoutSeconds+") to simulate! battleId="+sim.battleId);
				break; ;
			}
		}

		lastCycle = sim.lastCycle;
		return sim.battleResult;
	}
	
	/// <summary>
	/// Returns the estimated time span for the given number of battle cycles.
	/// </summary>
	/// <returns>The time span.</returns>
	/// <param name="cycles">Cycles.</param>
	public static TimeSpan CyclesToTimeSpan(int cycles)
	{
		// 1 second = 60 cycles
		int seconds = (int) (1.0f / 60.0f * (float) cycles);
		
		return new TimeSpan(0, 0, 0, seconds);
	}

	// takes the number of CYCLES ELAPSED and returns how long is left
	public static string CyclesElapsedToTimeRemainingString(int cycles)
	{
		int cyclesRemaining = DEBattleSimulator.maxBattleCycles - cycles;
		if (cyclesRemaining < 0) cyclesRemaining = 0;

		TimeSpan s = CyclesToTimeSpan(cyclesRemaining);

		return "0" + s.Minutes + ((s.Seconds<10) ? ":0" : ":") + s.Seconds;
	}
}
