/*
 * Holds a battle's outcome: points change, share destroyed, currencies taken, both sides'
 * identities, killed units with their positions, and updated structure hitpoints. It converts to
 * and from DEObjectData keyed by field name. IsReasonablyClose compares two summaries with
 * tolerances. VerboseCompareAgainstServersSummary checks selected fields exactly and logs every
 * mismatch. Stored hitpoints can be applied back to a game state's structures, where they can only
 * lower current values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// An object that summarises the result of a battle.
/// </summary>
public class DEBattleSummary
{
	public int id;
	public int attackersPointChange;
	public int attackerTotalPoints;
	/// <summary>
	/// Not stored; always the negation of the attacker's change, so +12 for the attacker reads as
	/// -12 here.
	/// </summary>
	public int defendersPointChange {get { return -this.attackersPointChange; }}
	public int lastCycle;
	public float percentageDestroyed;
	/// <summary>
	/// Derived each time from percentageDestroyed: 0.5 or more is a win, 0.49 a loss.
	/// </summary>
	public bool attackerWon { get { return percentageDestroyed >= 0.5f; } }
	public int currencyATaken;
	public int currencyBTaken;
	public bool revengeTaken;
	public bool error;
	public bool isRevenge;
	public int defenderId;
	public string defenderName;
	public int defenderGroupId;
	public string defenderGroupName;
	public int defenderTotalPoints;
	public int attackerId;
	public string attackerName;
	public int attackerGroupId;
	public string attackerGroupName;
	public bool finalised;
	public bool replayAvailable;
	
	public DateTime lastCommandTime = DateTime.MinValue;
	public HousedUnits killedDefendingHousedUnits = new HousedUnits();
	public HousedUnits killedAttackingHousedUnits = new HousedUnits();
	private List<Vector2> killedUnitPositions = new List<Vector2>();
	/// <summary>
	/// Keyed by structure id as text, holding each structure's hitpoints after the battle.
	/// </summary>
	private DEObjectData newStructureHitpoints = new DEObjectData();

	public bool IsReasonablyClose(DEBattleSummary other)
	{
		// Totals may differ by up to 5: 100 against 105 passes, 100 against 106 fails.
		if (DE.Abs(other.attackerTotalPoints - this.attackerTotalPoints) > 5)
		{
			return false;
		}
		// A gap above 0.3 in percentageDestroyed fails.
		if (DE.Abs(other.percentageDestroyed - this.percentageDestroyed) > 0.3f)
		{
			return false;
		}
		
		if (!this.IsReasonablyCloseCurrency(other.currencyATaken, this.currencyATaken)) return false;
		if (!this.IsReasonablyCloseCurrency(other.currencyBTaken, this.currencyBTaken)) return false;
		return true;
	}
	
	/// <summary>
	/// Both values must be non-negative and either both zero or both positive. If both are below
	/// 5000, any difference passes. Otherwise the gap relative to the larger may be at most 40%:
	/// 6000 against 10000 gives 0.4 and passes, 5900 against 10000 gives 0.41 and fails.
	/// </summary>
	private bool IsReasonablyCloseCurrency(int a, int b)
	{
		// basic validation
		if (a < 0 || b < 0) return false;
		if (a <= 0 && b > 0) return false;
		if (b <= 0 && a > 0) return false;
		
		// allow some margin of error
		if (a < 5000 && b < 5000) return true;
		if (a>0 || b>0)
		{
			if ((float) DE.Abs(a-b)/(float) DE.Max(a, b) > 0.4f) return false;
		}
		return true;
	}
	
	/// <summary>
	/// removes large data items to save space
	/// </summary>
	public void MakeLightWeight()
	{
		// Replaces the bulky collections with empty ones rather than null, so Add, the count
		// methods and ToData still work afterwards.
		this.killedDefendingHousedUnits = new HousedUnits();
		this.killedAttackingHousedUnits = new HousedUnits();
		this.killedUnitPositions = new List<Vector2>();
		this.newStructureHitpoints = new DEObjectData();
	}

	public DEObjectData ToData()
	{
		DEObjectData ret = new DEObjectData();

		ret.SetInt("id", this.id);
		ret.SetInt("attackersPointChange", this.attackersPointChange);
		ret.SetInt("currencyATaken", this.currencyATaken);
		ret.SetInt("currencyBTaken", this.currencyBTaken);
		ret.SetDate("lastCommandTime", this.lastCommandTime);
		ret.SetInt("defenderId", this.defenderId);
		ret.SetString("defenderName", this.defenderName);
		ret.SetInt("defenderGroupId", this.defenderGroupId);
		ret.SetString("defenderGroupName", this.defenderGroupName);
		ret.SetInt("defenderTotalPoints", this.defenderTotalPoints);

		ret.SetInt("attackerId", this.attackerId);
		ret.SetString("attackerName", this.attackerName);
		ret.SetInt("attackerGroupId", this.attackerGroupId);
		ret.SetString("attackerGroupName", this.attackerGroupName);
		ret.SetInt("attackerTotalPoints", this.attackerTotalPoints);

		ret.SetFloat("percentageDestroyed", this.percentageDestroyed);
		ret.SetData("killedDefendingHousedUnits", this.killedDefendingHousedUnits.Save());
		ret.SetData("killedAttackingHousedUnits", this.killedAttackingHousedUnits.Save());
		ret.SetData("newStructureHitpoints", this.newStructureHitpoints);
		// Flags are written only when true, keeping the stored data small.
		if (this.error) ret.SetBool("error", error);
		if (this.isRevenge) ret.SetBool("isRevenge", isRevenge);
		if (this.finalised) ret.SetBool("finalised", this.finalised);
		if (this.revengeTaken) ret.SetBool("revengeTaken", this.revengeTaken);
		if (this.replayAvailable) ret.SetBool("replayAvailable", this.replayAvailable);
		// lastCycle is written here and read by FromData, though the exact client-server
		// comparison does not include it.
		ret.SetInt("lastCycle", lastCycle);
		// Positions are flattened into keys killedUnitPositions_0, killedUnitPositions_1 and so
		// on, which FromData reads back until the first missing index.
		for (int i=0; i<killedUnitPositions.Count; i++) ret.SetVector2("killedUnitPositions_" + i, this.killedUnitPositions[i]);

		return ret;
	}

	public static DEBattleSummary FromData(DEObjectData data)
	{
		DEBattleSummary ret = null;
		if (data != null)
		{
			ret = new DEBattleSummary();
			ret.id = data.GetInt("id");
            ret.attackersPointChange = data.GetInt("attackersPointChange");
			ret.lastCycle = data.GetInt("lastCycle");
			ret.currencyATaken = data.GetInt("currencyATaken");
			ret.currencyBTaken = data.GetInt("currencyBTaken");
			ret.revengeTaken = data.GetBool("revengeTaken");
			
			// Defender ids, group ids and point totals default to -1 when absent, while attackerId
			// uses the reader's own default.
			ret.defenderId = data.GetInt("defenderId", -1);
			ret.defenderName= data.GetString("defenderName");
			ret.defenderGroupId = data.GetInt("defenderGroupId", -1);
			ret.defenderGroupName = data.GetString("defenderGroupName");
			ret.defenderTotalPoints = data.GetInt("defenderTotalPoints", -1);
			
			ret.attackerId = data.GetInt("attackerId");
			ret.attackerName = data.GetString("attackerName");
			ret.attackerGroupId = data.GetInt("attackerGroupId", -1);
			ret.attackerGroupName = data.GetString("attackerGroupName");
			ret.attackerTotalPoints = data.GetInt("attackerTotalPoints", -1);
			
			ret.percentageDestroyed = data.GetFloat("percentageDestroyed", 0.0f);
            ret.killedDefendingHousedUnits = new HousedUnits();
			// If Restore fails, a fresh empty collection replaces whatever partial state it left.
			if (!ret.killedDefendingHousedUnits.Restore(data.GetData("killedDefendingHousedUnits")))
			{
				ret.killedDefendingHousedUnits = new HousedUnits();
			}
            ret.killedAttackingHousedUnits = new HousedUnits();
			if (!ret.killedAttackingHousedUnits.Restore(data.GetData("killedAttackingHousedUnits")))
			{
				ret.killedAttackingHousedUnits = new HousedUnits();
			}
			ret.killedUnitPositions = new List<Vector2>();
			// Reading stops at the first gap, so positions after a missing index are not restored.
			for (int i=0; data.ContainsKey("killedUnitPositions_" + i); i ++)
			{
				ret.killedUnitPositions.Add(data.GetVector2("killedUnitPositions_"+i));
			}

			ret.lastCommandTime = data.GetDate("lastCommandTime");
			ret.newStructureHitpoints = data.GetData("newStructureHitpoints");
			ret.error = data.GetBool("error");
			ret.isRevenge = data.GetBool("isRevenge");
			ret.finalised = data.GetBool("finalised");
			ret.replayAvailable = data.GetBool("replayAvailable");
		}
		return ret;
	}
	

	public static DEBattleSummary FromString(string s)
	{
		// Input shorter than two characters, including the empty string, gives null without
		// parsing.
		if (s == null || s.Length < 2) return null;

		DEObjectData data = DEObjectData.FromString(s);
		return FromData(data);
	}

	public override string ToString()
	{
		return ToData().ToString();
	}

	public void AddKilledDefendingHousedUnit(HousedUnit housedUnit)
	{
		if (housedUnit == null)
		{
			DEDebug.LogError("housedUnit is null");
			return;
		}
		this.killedDefendingHousedUnits.Add(housedUnit);
	}

	public void AddKilledAttackingHousedUnit(HousedUnit housedUnit)
	{
		if (housedUnit == null)
		{
			DEDebug.LogError("housedUnit is null");
			return;
		}
		this.killedAttackingHousedUnits.Add(housedUnit);
	}

	public void AddKilledUnitPosition(Vector2 p)
	{
		this.killedUnitPositions.Add(p);
	}
	
	/// <summary>
	/// Counting and indexing here cover the defending side's killed units only.
	/// </summary>
	public int KilledHousedUnitCount()
	{
		return this.killedDefendingHousedUnits.Size();
	}
	
	public HousedUnit GetKilledHousedUnit(int index)
	{
		return this.killedDefendingHousedUnits.GetAt(index);
	}
	
	public int KilledUnitPositionCount()
	{
		return this.killedUnitPositions.Count;
	}
	
	public Vector2 GetKilledUnitPosition(int index)
	{
		return this.killedUnitPositions[index];
	}
	
	public void SetStructureHitpoints(DEObject_Structure structure)
	{
		// Stored under the structure id as text; a later call for the same structure overwrites
		// the earlier value.
		this.newStructureHitpoints.SetFloat(structure.id.ToString(), structure.hitPoints);
	}
	
	void UpdateStructureHitpoints(DEObject_Structure structure)
	{
		if (this.newStructureHitpoints.ContainsKey(structure.id.ToString()))
		{
			// The stored value is clamped to 0 through max hitpoints and can only lower current
			// hitpoints. With max 250 and current 200, a stored 300 leaves 200, while a stored 120
			// sets 120.
			structure.hitPoints = DE.Min(structure.hitPoints, DE.Clamp(this.newStructureHitpoints.GetFloat(structure.id.ToString()), 0.0f, (float) structure.CalcMaxHitPoints()));
		}
	}

	public void UpdateStructureHitpoints(DEGameState gameState)
	{
		for (int i=0; i<gameState.ObjectCount(); i++)
		{
			// Every object in the state is visited, and anything that isn't a structure is
			// skipped.
			DEObject_Structure structure = gameState.GetObjectByIndex(i) as DEObject_Structure;
			if (structure != null)
			{
				UpdateStructureHitpoints(structure);
			}
		}
	}

	/// <summary>
	/// Compares against servers summary.
	/// </summary>
	/// <returns><c>true</c>, if both summaries are equal, <c>false</c> otherwise.</returns>
	/// <param name="serverSummary">Server summary.</param>
	public bool VerboseCompareAgainstServersSummary(DEBattleSummary serverSummary)
	{
		// Each comparison sits left of || so it runs even after an earlier mismatch, logging every
		// difference. Killed units and positions are compared by count only, not by content.
		bool differs = false;
		differs = !CompareInts("id", this.id, serverSummary.id) || differs;
		differs = !CompareBools("revengeTaken", this.revengeTaken, serverSummary.revengeTaken) || differs;
		differs = !CompareInts("currencyATaken", this.currencyATaken, serverSummary.currencyATaken) || differs;
		differs = !CompareInts("currencyBTaken", this.currencyBTaken, serverSummary.currencyBTaken) || differs;
		differs = !CompareInts("attackersPointChange", this.attackersPointChange, serverSummary.attackersPointChange) || differs;
		differs = !CompareFloats("percentageDestroyed", this.percentageDestroyed, serverSummary.percentageDestroyed) || differs;
		differs = !CompareInts("defenderId", this.defenderId, serverSummary.defenderId) || differs;
		differs = !CompareInts("killedHousedUnits", this.killedDefendingHousedUnits.Size(), serverSummary.killedDefendingHousedUnits.Size()) || differs;
		differs = !CompareInts("killedUnitPositions", this.killedUnitPositions.Count, serverSummary.killedUnitPositions.Count) || differs;
		
		return differs == false;
	}
	
	bool CompareBools(string description, bool a, bool b)
	{
		if (a != b)
		{
			DEDebug.LogWarning("CompareBattleEndedMessages - " + description + " client=" + a + " server=" + b);
			return false;
		}
		else
		{
			return true;
		}
	}
	
	bool CompareInts(string description, int a, int b)
	{
		if (a != b)
		{
			DEDebug.LogWarning("CompareBattleEndedMessages - " + description + " client=" + a + " server=" + b);
			return false;
		}
		else
		{
			return true;
		}
	}
	
	bool CompareFloats(string description, float a, float b)
	{
		// Values within 0.0001 count as equal, so tiny float differences between client and server
		// don't register as a mismatch.
		if (DE.Abs(a-b) < 0.0001f)
		{
			return true;
		}
		else
		{
			DEDebug.LogWarning("CompareBattleEndedMessages - " + description + " client=" + a + " server=" + b);
			return false;
		}
	}
}
