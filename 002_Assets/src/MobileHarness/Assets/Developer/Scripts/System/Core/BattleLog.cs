/*
 * Holds the merged battle history received from the server. When the home town screen is showing,
 * it raises a popup for a recent attack by someone else. Shown battle ids are remembered in
 * PlayerPrefs so the popup fires once per attack.
 */
using UnityEngine;


public static class BattleLog
{
	private const int maxRecordedInstantAttackIds = 20;
	private const string iaPrefix = "shownInstantAttack_";

	private static DEBattleSummaryList battleLog = null;

	public static DEBattleSummaryList Get()
	{
		return battleLog;
	}

	public static void ReceiveBattleLog(DEObjectData data)
	{
		// The first log received is kept as is; later logs are merged into it entry by entry
		// through InsertOrdered.
		DEBattleSummaryList receivedLog = DEBattleSummaryList.FromData(data);
		if (battleLog != null)
		{
			for (int i = 0; i < receivedLog.count; ++i)
			{
				battleLog.InsertOrdered(receivedLog.GetAt(i));
			}
		}
		else
		{
			battleLog = receivedLog;
		}

		if (Game.currentScreen is GameScreen_Town_Home)
		{
			CheckInstantAttack();
		}
	}
	
	static private void CheckInstantAttack()
	{
		if (battleLog != null)
		{
			for (int i = 0; i < battleLog.count; i++)
			{
				var id = battleLog.GetAt(i).id;
				double minutesSinceAttack = (DE.serverNow.Subtract(battleLog.GetAt(i).lastCommandTime)).TotalMinutes;
				// An entry qualifies when the attacker is not the stored home town, its last
				// command was under two minutes ago and its id hasn't been shown; only the first
				// match is handled per call.
				if (battleLog.GetAt(i).attackerId != PlayerPrefs.GetInt("HomeTownID", -1) && minutesSinceAttack > 0 && minutesSinceAttack < 2 && !HasIntantAttackBeenPlayed(id))
				{
					var del = new UIButtonClickHandler_Delegate.OnClickHandlerDelegate(() => { GameScreen_Town_Battle_Replay.GoTo_InstantAttack(id); });
					var attackPopUp = PopupWindows.DisplayBeingAttackedPopUp(battleLog.GetAt(i).attackerName, battleLog.GetAt(i).id, del);
					var popUpTime = DE.serverNow;
					// The handler returns true until more than three seconds have passed since the
					// popup appeared, then removes the popup and opens the replay itself.
					attackPopUp.AddHandler(new UIControlHandler_Delegate((c) => { if (DE.serverNow.Subtract(popUpTime).TotalSeconds > 3) { attackPopUp.RemoveFromTree(); GameScreen_Town_Battle_Replay.GoTo_InstantAttack(id); return false; } return true;}, null));
					
					attackPopUp.MakeInfoUnique().zOffset += 0.5f;

					AudioManager.Play("music_instant_attacked");	
					RecordInstantAttackShown(id);
					break;
				}
			}
		}
	}
	/// <summary>
	/// Only slots 0 to 19 are searched, so only the 20 most recently recorded ids count.
	/// </summary>
	static bool HasIntantAttackBeenPlayed(int battleId)
	{
		for (int i = 0; i < maxRecordedInstantAttackIds; ++i)
		{
			if (PlayerPrefs.GetInt(iaPrefix + i, -1) == battleId)
			{
				return true;
			}
		}
		return false;
	}

	static void RecordInstantAttackShown(int battleId)
	{
		// Shifts stored ids one slot up, working from the highest slot down so none is overwritten
		// before it is copied, then writes the newest id into slot 0.
		for (int i = 50; i >= 0; --i)
		{
			if (PlayerPrefs.HasKey(iaPrefix + (i - 1)))
			{
				PlayerPrefs.SetInt(iaPrefix + i, PlayerPrefs.GetInt(iaPrefix + (i - 1)));
			}
		}

		PlayerPrefs.SetInt(iaPrefix + 0, battleId);
	}
}
