/*
 * Holds one player's progress counters, achievement levels, video-watch state and single-player
 * level records. The class is serialized both by .NET serialization and by protobuf-net, which
 * takes every public field as an implicit member, so adding, renaming or reordering public fields
 * can change how saved data maps back. ResetAll zeroes the counters and the video state, drops the
 * level records, and then calls ResetAchievements for the level fields. DebugProgress and ToString
 * cover only the counters, not the achievement levels.
 */
using UnityEngine;
using System;

[Serializable]
[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
public class DEGameStats {
	#region AchievementsData
		
	public int totalSpecialCurrencyCollectedFromMap;
	public int totalCurrencyASpend;

	public int totalCurrencyBSpend;
	public int attacksWon;
	public int defensesWon;
	public int revengesWon;
	public int donatedTroops;
	public int receivedTroops;
	public int achievement_ILikeIt_Level;
	public int achievement_Vindicated_Level;
	public int achievement_SpecialCurrencyAddict_Level;
	public int achievement_HQRefurbished_Level;
	public int achievement_HQFortress_Level;
	public int achievement_Defender_Level;
	public int achievement_Aligned_Level;
	public int achievement_BattleMaster_Level;
	public int achievement_FirstSteps_Level;
	public int achievement_TroopDonator_Level;
	public int achievement_TroopReceiver_Level;
	
	#endregion

	public int numberOfWatchedVideos;
	/// <summary>
	/// MinValue is the reset value, earlier than any real date.
	/// </summary>
	public DateTime dateToRefreshVideos = DateTime.MinValue;
	public DESinglePlayerLevelInfo[] singlePlayerLevelInfo;
	
	public DEGameStats() {
	}

	public void ResetAll() {
		totalSpecialCurrencyCollectedFromMap = 0;
		totalCurrencyASpend = 0;
		totalCurrencyBSpend = 0;
		attacksWon = 0;
		defensesWon = 0;
		revengesWon = 0;
		donatedTroops = 0;
		receivedTroops = 0;
		// This is reset to null, not to an empty array, so readers of singlePlayerLevelInfo must
		// handle null.
		singlePlayerLevelInfo = null;
		dateToRefreshVideos = DateTime.MinValue;
		numberOfWatchedVideos = 0;
		
		ResetAchievements();
	}

	public void ResetAchievements() {
		achievement_ILikeIt_Level = 0;
		achievement_Vindicated_Level = 0;
		achievement_SpecialCurrencyAddict_Level = 0;
		achievement_HQRefurbished_Level = 0;
		achievement_HQFortress_Level = 0;
		achievement_Defender_Level = 0;
		achievement_Aligned_Level = 0;
		achievement_BattleMaster_Level = 0;
		achievement_FirstSteps_Level = 0;
		achievement_TroopDonator_Level = 0;
		achievement_TroopReceiver_Level = 0;
	}
	
	/// <summary>
	/// This bumps counters by fixed steps (for example +1000 per currency and +10 attacks), leaving
	/// achievement levels and video state unchanged.
	/// </summary>
	public void DebugProgress() {
		totalSpecialCurrencyCollectedFromMap++;
		totalCurrencyASpend += 1000;
		totalCurrencyBSpend += 1000;
		attacksWon += 10;
		defensesWon += 10;
		donatedTroops += 100;
		receivedTroops += 100;
		revengesWon += 1;
	}
	
	
	/// <summary>
	/// The text lists only the eight counters, one "name = value" pair per line.
	/// </summary>
	public override string ToString() {
		return string.Format("" +
		                     "totalSpecialCurrencyCollectedFromMap = {0}\n" +
		                     "totalCurrencyASpend = {1}\n" +
		                     "totalCurrencyBSpend = {2}\n" +
		                     "attacksWon = {3}\n" +
		                     "defensesWon = {4}\n" +
		                     "revengesWon = {5}\n" +
		                     "donatedTroops = {6}\n" +
		                     "receivedTroops = {7}\n",
		                     
		                     totalSpecialCurrencyCollectedFromMap.ToString(),
		                     totalCurrencyASpend.ToString(),
		                     totalCurrencyBSpend.ToString(),
		                     attacksWon.ToString(),
		                     defensesWon.ToString(),
		                     revengesWon.ToString(),
		                     donatedTroops.ToString(),
		                     receivedTroops.ToString());
	}
}
