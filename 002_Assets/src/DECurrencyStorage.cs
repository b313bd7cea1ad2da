using UnityEngine;

/// <summary>
/// The amount of one currency held inside a structure. Its capacity is the owner's spreadsheet maxStorage at its current level.
/// </summary>
public class DECurrencyStorage
{
	public DECurrencyType currencyType;
	private DEObject owner;
	private int unitsStored;
	private int startingAmount;

	public DECurrencyStorage(DECurrencyType currencyType, DEObject owner)
	{
		this.currencyType = currencyType;
		this.owner = owner;
	}

	public int maxStorage
	{
		get { return owner.spreadsheet.maxStorage; }
	}

	public float percentageFull
	{
		get
		{
			int max = maxStorage;
			return max > 0 ? (float)unitsStored / (float)max : 0.0f;
		}
	}

	public int GetUnitsStored()
	{
		return unitsStored;
	}

	// returns the amount actually stored
	public int Deposit(int units)
	{
		int deposited = Mathf.Clamp(units, 0, maxStorage - unitsStored);
		unitsStored += deposited;
		return deposited;
	}

	// returns the amount actually taken
	public int Withdraw(int units)
	{
		int withdrawn = Mathf.Clamp(units, 0, unitsStored);
		unitsStored -= withdrawn;
		return withdrawn;
	}

	/// <summary>
	/// Remember the amount held when the battle starts; hits take a share of it.
	/// </summary>
	public void ObtainStartingAmount()
	{
		startingAmount = unitsStored;
	}

	/// <summary>
	/// Lose the share of the starting amount that the lost hitpoints stand for, and credit it to the attacker's loot.
	/// </summary>
	public void TakeHit(float fractionOfHitpointsRemaining)
	{
		int remaining = Mathf.CeilToInt(startingAmount * Mathf.Clamp01(fractionOfHitpointsRemaining));
		if (unitsStored <= remaining)
		{
			return;
		}

		int taken = unitsStored - remaining;
		unitsStored = remaining;

		if (currencyType == DECurrencyType.Currency0)
		{
			owner.world.battleSummary.currencyATaken += taken;
		}
		else if (currencyType == DECurrencyType.LifeForce)
		{
			owner.world.battleSummary.currencyBTaken += taken;
		}
	}

	public DEObjectData Save()
	{
		DEObjectData data = new DEObjectData();
		data.SetInt("unitsStored", unitsStored);
		return data;
	}

	public void Restore(DEObjectData data)
	{
		if (data != null)
		{
			unitsStored = data.GetInt("unitsStored", 0);
		}
	}
}
