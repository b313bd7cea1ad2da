/*
 * Base for a structure that produces one currency over time. Production builds up from
 * timeLastUpdated at the spreadsheet's hourly rate and is moved into the internal
 * DECurrencyStorage only on collect or after more than 600 seconds, capped by maximum storage.
 * Collecting empties internal storage into the world and puts back whatever the world cannot take.
 * Subclasses supply the currency type, route the collect message and provide the sound and storage
 * warning.
 */
using System;
using UnityEngine;
using Priralin;

//abstract
public abstract class DEObject_Extractor : DEObject_ResourceHolder
{
	public DateTime timeLastUpdated;
	public DECurrencyStorage storage;

	private DECurrencyType _currencyType = DECurrencyType.INVALID;

	public DEObject_Extractor(DECurrencyType currencyType)
	{
		shape = new FShape_Rect(new Vector2(3, 3));
		// MaxValue makes the first CheckTimeLastUpdated pull the time back to world.now, so
		// production starts counting from the first update or save.
		timeLastUpdated = DateTime.MaxValue;

		_currencyType = currencyType;

		// Types at or beyond LAST_EXTRACTOR are logged, but construction continues.
		if(_currencyType >= DECurrencyType.LAST_EXTRACTOR)
		{
			DEDebug.LogError( "Invalid currency type.");
		}

		storage = new DECurrencyStorage(currencyType, this);
	}

	public override Vector2 gridArea
	{
		get { return new Vector2(3, 3); }
	}

	public override void Update()
	{
		CheckTimeLastUpdated();

		// move produced resources into internal storage once more than 600 seconds have passed since the last update
		// the reason we don't want to do this every time is because we have to update the bits every time the built in storage gets touched
		if (level > 0 && (world.now - timeLastUpdated).TotalSeconds > 600)
		{
			UpdateInternalStorage();
		}

		base.Update();
	}

	public TimeSpan timeSinceLastCollected
	{
		get 
		{
			var diff = TimeSpan.Zero;
			if (world != null)
			{
				diff = world.now - timeLastUpdated;
				if (diff.TotalSeconds < 0)
				{
					// A clock that is behind timeLastUpdated gives zero rather than negative time,
					// and with no world the result is also zero.
					diff = new TimeSpan(0);
				}
			}
			return diff;
		}
	}

	public int GetCurrentStorage()
	{
		return GetCurrentStorage(_currencyType);
	}

	public int GetCurrentStorage(DECurrencyType currencyType)
	{	
		if (currencyType == _currencyType)
		{
			// Includes production that has not yet been moved into storage.
			return ComputeNotTrasferredStorage() + storage.GetUnitsStored();
		}

		return 0;
	}

	public int GetMaxStorage(DECurrencyType currencyType)
	{
		if (currencyType == _currencyType)
		{
			return storage.maxStorage;
		}

		return 0;
	}

	private int CalcProductionBonus()
	{
		var bonus = 0;

		return bonus;
	}

	//computes the actual amount produced for an hour
	private int CalcProductionPerHour()
	{
		return spreadsheet.productionPerHour + CalcProductionBonus();
	}

	//checks current internal storage and time since last update and returns the difference
	private int ComputeNotTrasferredStorage()
	{
		var productionPerHour = CalcProductionPerHour();
		// E.g. 2.5 hours at 200 per hour gives 500, truncated to an int.
		var computedProduced = (int)(timeSinceLastCollected.TotalHours * productionPerHour);
		// Capped so that stored plus pending never passes spreadsheet.maxStorage: with 800 stored
		// and a maximum of 1000, the 500 above becomes 200.
		if (computedProduced + storage.GetUnitsStored() < spreadsheet.maxStorage)
		{
            return computedProduced;
		}
		else
		{
			return spreadsheet.maxStorage - storage.GetUnitsStored();
		}
	}

	public float percentageFull
	{
		get { return ((float)GetCurrentStorage()) / ((float)spreadsheet.maxStorage); }
	}

	private void CheckTimeLastUpdated()
	{
		if (timeLastUpdated.CompareTo(world.now) > 0)
		{
			timeLastUpdated = world.now;
		}
	}

	#region Save/Restore

	public override DEObjectData Save()
	{
		var data = base.Save();
		// Run before writing so the unset MaxValue time is not saved.
		CheckTimeLastUpdated();
		data.SetDate("timeLastUpdated", timeLastUpdated);
        data.SetData("storage", storage.Save());
		return data;
	}

	public override bool Restore(DEObjectData data)
	{
        if (base.Restore(data))
        {
            timeLastUpdated = data.GetDate("timeLastUpdated");
            storage.Restore(data.GetData("storage"));
            // ObtainStartingAmount runs only after the saved storage state has been restored.
            storage.ObtainStartingAmount();
            return true;
        }
        return false;
	}

	#endregion Save/Restore

	public void UpdateInternalStorage()
	{
		var numNotTransferred = ComputeNotTrasferredStorage();
		// The clock is reset after pending production is computed, so the same time is not counted
		// twice.
		timeLastUpdated = world.now;
		// A second clamp, this time against the storage's own maxStorage.
		if (numNotTransferred + storage.GetUnitsStored() > storage.maxStorage)
		{
			storage.Deposit(storage.maxStorage - storage.GetUnitsStored());
		}
		else
		{
			storage.Deposit(numNotTransferred);
		}
	}

	public int Collect()
	{
	UpdateInternalStorage();

	var retValue = storage.GetUnitsStored();
	// Everything stored is withdrawn and returned, so the caller must put back whatever it cannot
	// place.
	storage.Withdraw(retValue);
	return retValue;
	}

	protected virtual void PlayCollectSound()
	{
		DEDebug.LogError("Not implemented.");
	}

	protected void ProcessCollectMessage(DECurrencyType ct)
	{
		var ret = Collect();
		if (ret > 0)
		{
			var remainder = world.DepositCurrency(ct, ret);
			// DepositCurrency returns the amount the world did not take, so any difference means
			// something was deposited and the sound plays.
			if (remainder != ret)
			{
				PlayCollectSound();
			}
			// When nothing was deposited, the generic message is shown if free slots exist, and
			// the subclass message is shown otherwise.
			if (remainder == ret)
			{
				int trash, numSlotsFree;
				world.CalcTotalCurrency(ct, out trash, out numSlotsFree);
				if (numSlotsFree > 0)
				{
					UserMessages.ReportId("not_enough_storage");
				}
				else
				{
					ReportNeedStorage();
				}
			AudioManager.Play("ui_not_enough_storage_space_currency");
			}
			if (remainder > 0)
			{
				// The leftover goes back into internal storage, e.g. collecting 500 with room for
				// 300 puts 200 back.
				storage.Deposit(remainder);
			}
		}
	}

	protected virtual void ReportNeedStorage()
	{
	}

	//lose production as you get knocked around
	public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker)
	{
		base.TakeHit(points, hitDirection, attacker);
		// The share of hit points left after the hit is passed on to storage.
		var percentageRemaining = hitPoints / CalcMaxHitPoints();
		storage.TakeHit(percentageRemaining);
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade);

		if (forUpgrade)
		{
			var currentProduction = spreadsheet.productionPerHour;
			// Reads next-level values by raising level for the spreadsheet lookup and restoring it
			// right after, the same way for each row below.
			level++;
			var nextLevelProduction = spreadsheet.productionPerHour;
			level--;

			addContentLine(
				UIText.Get("production_per_hour"), 
				UpgradeDeltaDelegate(currentProduction, nextLevelProduction)
				);

			currentProduction = CalcProductionBonus();
			level++;
			nextLevelProduction = CalcProductionBonus();
			level--;

			if (nextLevelProduction > 0)
			{
				addContentLine(
					UIText.Get("production_bonus"), 
					UpgradeDeltaDelegate(currentProduction, nextLevelProduction)
					);
			}

			addContentLine(null, null, true);

			var currentCapacity = spreadsheet.maxStorage;
			level++;
			nextLevelProduction = spreadsheet.maxStorage;
			level--;

			addContentLine(
				UIText.Get("capacity"), 
				UpgradeDeltaDelegate(currentCapacity, nextLevelProduction)
				);
		}
		else
		{
			addContentLine(UIText.Get("production_per_hour"), () => spreadsheet.productionPerHour.ToString());

			var bonusProduction = CalcProductionBonus();
			if (bonusProduction > 0)
			{
				addContentLine(UIText.Get("production_bonus"), () => "#FFFF00FF+" + CalcProductionBonus().ToString());
				addContentLine(UIText.Get("production_total"), () => "#55FF55FF" + CalcProductionPerHour().ToString());
			}

			addContentLine(null, null, true);

			addContentLine(UIText.Get("capacity"), () => spreadsheet.maxStorage.ToString());
		}
	}
}
