/*
 * Keeps one tech level per unit type, which defaults to 1 until that type is researched. At most
 * one research runs at a time, timed against world.now. A "researchTech" message starts a
 * research: it checks IsUpgradeAllowed, reads the cost and time from GetResearchData and deducts
 * the currency. Update finishes the research once no time is left, and a "finishResearch" message
 * finishes it early for crystals. Save and Restore carry the tech levels and any running research.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Researches the level at which each unit type is trained. The workshop spreadsheet names, per workshop level,
// the highest tech level of each unit type ("<objectTypeId>_maxLevel"); the unit spreadsheets name the research
// cost and time of each unit level ("researchCurrencyACost"/"researchCurrencyBCost", "researchTime").
public class DEObject_Workshop : DEObject_Structure
{
	/// <summary>
	/// Only researched types have entries; any other type counts as level 1.
	/// </summary>
	private Dictionary<string, int> techLevels = new Dictionary<string, int>();
	private bool _researching = false;
	private string _currentlyResearchingTech;
	private DateTime researchStartTime;

	public DEObject_Workshop()
	{
		shape = new FShape_Rect(gridArea);
	}

	public override Vector2 gridArea
	{
		get { return new Vector2(3, 3); }
	}

	public override string objectTypeId
	{
		get { return "workshop"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Workshop"; }
	}

	public bool researching
	{
		get { return _researching; }
	}

	public string currentlyResearchingTech
	{
		get { return _currentlyResearchingTech; }
	}

	public TimeSpan researchTimeLeft
	{
		get
		{
			if (!researching)
			{
				return TimeSpan.Zero;
			}
			// The research time of the next level minus the time since the start. The result goes
			// negative once overdue: a 2h research started 3h ago gives -1h.
			return GetResearchTime(_currentlyResearchingTech).Subtract(world.now.Subtract(researchStartTime));
		}
	}

	public float researchPercentageComplete
	{
		get
		{
			if (!researching)
			{
				return 0f;
			}
			// For example, 10h in total with 4h left gives 1 - 0.4 = 0.6. Clamp01 keeps an overdue
			// research at 1.
			float p = 1f - (float)(researchTimeLeft.TotalSeconds / GetResearchTime(_currentlyResearchingTech).TotalSeconds);
			return DE.Clamp01(p);
		}
	}

	public int GetCurrentTechLevelForObjectType(string objectTypeId)
	{
		int techLevel;
		return techLevels.TryGetValue(objectTypeId, out techLevel) ? techLevel : 1;
	}

	public bool MaxLevelReached(string objectTypeId)
	{
		int techLevel = GetCurrentTechLevelForObjectType(objectTypeId);
		// Compares against the unit type's own maximum level, read from the unit spreadsheet at
		// the current tech level.
		return techLevel >= new SpreadsheetHelper_Int(objectTypeId, techLevel).maxLevel;
	}

	// the lowest workshop level that allows researching the next level, -1 if none does
	public int GetRequiredWorkshopLevelForNextResearch(string objectTypeId)
	{
		// For example, at tech level 2, nextLevel is 3, and the loop looks for the first workshop
		// level whose "<type>_maxLevel" is at least 3.
		int nextLevel = GetCurrentTechLevelForObjectType(objectTypeId) + 1;
		int currentLevel = level;
		int requiredLevel = -1;
		for (int l = 1; l <= spreadsheet.maxLevel; ++l)
		{
			// level is switched to each candidate so that spreadsheet answers for workshop level
			// l. It is put back after the loop, so no return may come before that.
			level = l;
			if (spreadsheet.GetInt(objectTypeId + "_maxLevel", 0) >= nextLevel)
			{
				requiredLevel = l;
				break;
			}
		}
		level = currentLevel;
		return requiredLevel;
	}

	public bool IsUpgradeAllowed(string objectTypeId)
	{
		int requiredLevel = GetRequiredWorkshopLevelForNextResearch(objectTypeId);
		// Needs an idle, non-upgrading workshop at or above the required level. If only level 3
		// allows the next research, a level-2 workshop must be upgraded first.
		return !researching && !upgrading && !MaxLevelReached(objectTypeId) && requiredLevel != -1 && requiredLevel <= level;
	}

	public bool GetResearchData(string objectTypeId, out int nextLevel, out DECurrencyType currencyType, out int cost, out TimeSpan time)
	{
		nextLevel = GetCurrentTechLevelForObjectType(objectTypeId) + 1;
		SpreadsheetHelper_Int unitSpreadsheet = new SpreadsheetHelper_Int();
		// Fails when the unit type has no spreadsheet row for the next level; the out values are
		// then INVALID, 0 and zero time.
		if (!unitSpreadsheet.Configure(objectTypeId, nextLevel))
		{
			currencyType = DECurrencyType.INVALID;
			cost = 0;
			time = TimeSpan.Zero;
			return false;
		}
		// A positive life-force cost takes precedence; otherwise the silver cost is used.
		cost = unitSpreadsheet.GetInt("researchCurrencyBCost", 0, false);
		currencyType = DECurrencyType.LifeForce;
		if (cost <= 0)
		{
			cost = unitSpreadsheet.GetInt("researchCurrencyACost", 0, false);
			currencyType = DECurrencyType.Currency0;
		}
		time = unitSpreadsheet.GetTimeSpan("researchTime", TimeSpan.Zero);
		return true;
	}

	private TimeSpan GetResearchTime(string objectTypeId)
	{
		int nextLevel;
		DECurrencyType currencyType;
		int cost;
		TimeSpan time;
		GetResearchData(objectTypeId, out nextLevel, out currencyType, out cost, out time);
		return time;
	}

	public int ComputeRunesForFinishingResearchNow()
	{
		// Two crystals per hour left, rounded up, with at least 1: 1.2h left costs ceil(2.4) = 3.
		return DECurrencyCalculator.TimeToPremiumCurrency(researchTimeLeft.TotalHours);
	}

	// a unit that has just been trained walks out of the workshop
	public void CommissionUnit(DEObject_Unit unit)
	{
		unit.SetPosition(position2D);
		unit.stateMachine.SetState(StateId.IdleMove);
	}

	public override void Update()
	{
		base.Update();
		// Finishing happens in Update, so a research that has run out while the town was saved
		// finishes on the first update after Restore.
		if (researching && researchTimeLeft.TotalSeconds <= 0)
		{
			FinishResearch();
		}
	}

	private void FinishResearch()
	{
		// Raises the level by one from its current value, which is 1 for a type never researched
		// before.
		techLevels[_currentlyResearchingTech] = GetCurrentTechLevelForObjectType(_currentlyResearchingTech) + 1;
		_researching = false;
		_currentlyResearchingTech = null;
		UserMessages.ReportId("research_complete");
	}

	public override bool ProcessMessage(DEObjectData message)
	{
		if (message.GetString("id") == "researchTech")
		{
			return ProcessMessage_ResearchTech(message.GetString("objectTypeId"));
		}
		if (message.GetString("id") == "finishResearch")
		{
			// Crystals are deducted before finishing. With no research running, nothing is
			// deducted and the message fails.
			if (researching && world.DeductRunes(ComputeRunesForFinishingResearchNow()))
			{
				FinishResearch();
				return true;
			}
			return false;
		}
		return base.ProcessMessage(message);
	}

	private bool ProcessMessage_ResearchTech(string objectTypeId)
	{
		int nextLevel;
		DECurrencyType currencyType;
		int cost;
		TimeSpan time;
		if (objectTypeId == null || !IsUpgradeAllowed(objectTypeId) || !GetResearchData(objectTypeId, out nextLevel, out currencyType, out cost, out time))
		{
			DEDebug.LogError("Unable to research " + objectTypeId);
			return false;
		}
		// Currency is taken only after every check passes, and before the research state is set.
		if (!world.DeductCurrency(currencyType, cost))
		{
			DEDebug.LogError("Not enough currency to research " + objectTypeId);
			return false;
		}
		_researching = true;
		_currentlyResearchingTech = objectTypeId;
		researchStartTime = world.now;
		// A zero research time completes the research within the same message.
		if (time.TotalSeconds <= 0)
		{
			FinishResearch();
		}
		return true;
	}

	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		DEObjectData techData = new DEObjectData();
		int i = 0;
		foreach (KeyValuePair<string, int> tech in techLevels)
		{
			DEObjectData item = new DEObjectData();
			item.SetString("objectTypeId", tech.Key);
			item.SetInt("level", tech.Value);
			// Entries are keyed "0", "1", … in dictionary order, which Restore relies on to read
			// them back.
			techData.SetData(i.ToString(), item);
			i++;
		}
		data.SetData("techLevels", techData);
		if (researching)
		{
			data.SetBool("researching", true);
			data.SetString("currentlyResearchingTech", _currentlyResearchingTech);
			data.SetDate("researchStartTime", researchStartTime);
		}
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
		{
			return false;
		}
		techLevels = new Dictionary<string, int>();
		DEObjectData techData = data.GetData("techLevels");
		// Reading stops at the first missing index, so entries after a gap are not restored.
		for (int i = 0; techData != null && techData.ContainsKey(i.ToString()); i++)
		{
			DEObjectData item = techData.GetData(i.ToString());
			techLevels[item.GetString("objectTypeId")] = item.GetInt("level");
		}
		// When these keys are absent, as Save leaves them for an idle workshop, the workshop
		// restores as idle.
		_researching = data.GetBool("researching", false);
		_currentlyResearchingTech = data.GetString("currentlyResearchingTech", null);
		researchStartTime = data.GetDate("researchStartTime", DateTime.MinValue);
		return true;
	}
}
