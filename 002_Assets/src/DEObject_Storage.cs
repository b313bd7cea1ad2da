/*
 * Provides storage buildings whose per-currency DECurrencyStorage slots are filled by subclasses;
 * every accessor, Deposit and Withdraw returns 0 for a currency without a slot and otherwise hands
 * the call to that slot. Save writes each slot under its numeric index, and Restore reads two
 * legacy named keys first, then the indexed keys, then asks each slot for its starting amount.
 * Damage passes the remaining hit-point fraction to every slot, and the info grid shows life force
 * and silver rows only for currencies the building can hold.
 */
using UnityEngine;

public abstract class DEObject_Storage : DEObject_ResourceHolder
{
    /// <summary>
    /// One slot per DECurrencyType index; a null slot means this building cannot hold that
    /// currency.
    /// </summary>
    protected DECurrencyStorage[] storages = new DECurrencyStorage[(int)DECurrencyType.Num];

	public DEObject_Storage()
	{
		shape = new FShape_Rect(Vector2.one);
	}

	public override Vector2 gridArea
	{
		get
		{
			return new Vector2(3,3);
		}
	}

    /// <summary>
    /// Get the maximum storage of a certain currency
    /// </summary>
    public int GetMaxStorage(DECurrencyType currencyType)
    {
        if (storages[(int)currencyType] != null)
            return storages[(int)currencyType].maxStorage;

        return 0;
    }

    /// <summary>
    /// Get the units of a certain currency stored
    /// </summary>
    public int GetUnitsStored(DECurrencyType currencyType)
    {
        if (storages[(int)currencyType] != null)
            return storages[(int)currencyType].GetUnitsStored();

        return 0;
    }

    /// <summary>
    /// Deposit a number of units of a certain currency
    /// </summary>
    public int Deposit(DECurrencyType currencyType, int units)
    {
        if (storages[(int)currencyType] != null)
            return storages[(int)currencyType].Deposit(units);

        return 0;
    }

    /// <summary>
    /// Withdraw a number of units of a certain currency
    /// </summary>
    public int Withdraw(DECurrencyType currencyType, int units)
    {
        if (storages[(int)currencyType] != null)
            return storages[(int)currencyType].Withdraw(units);

        return 0;
    }

    /// <summary>
    /// Get the percentage of storage filled for a certain currency.
    /// Returns 0 if there is no storage of specified currency
    /// </summary>
    public float GetPercentageFull(DECurrencyType currencyType)
    {
        if (storages[(int)currencyType] != null)
            return storages[(int)currencyType].percentageFull;

        return 0.0f;
    }

    public override DEObjectData Save()
    {
        DEObjectData data = base.Save();

        for (int i = 0; i < (int)DECurrencyType.Num; i++)
        {
            // Keys are built from the enum's integer value, e.g. a currency with value 2 saves as
            // storageData_2, so changing the enum order changes which slot each key fills.
            if (storages[i] != null)
                data.SetData("storageData_" + i, storages[i].Save());
        }

        return data;
    }

    public override bool Restore(DEObjectData data)
    {
        if (base.Restore(data))
        {
            // Legacy support
            DEObjectData subData = null;

            // Legacy MetalOre
            subData = data.GetData("storageData_MetalOre");
            if (subData != null)
            {
                DEDebug.LogWarning("Restored legacy metal ore storage. Ignore following message");
                storages[(int)DECurrencyType.Currency0].Restore(subData);
            }

            // Legacy LifeForce
            subData = data.GetData("storageData_LifeForce");
            if (subData != null)
            {
                DEDebug.LogWarning("Restored legacy life force storage. Ignore following message");
                storages[(int)DECurrencyType.LifeForce].Restore(subData);
            }
            
            for (int i = 0; i < (int)DECurrencyType.Num; i++)
            {
                if (storages[i] != null)
                    storages[i].Restore(data.GetData("storageData_" + i));
            }
            // Runs after every slot is restored, and only when base.Restore succeeded.
            ObtainStartingAmounts();

            return true;
        }

        return false;
    }

    public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker)
    {
        base.TakeHit(points, hitDirection, attacker);

        // Computed after the base hit lands: 300 of 1000 hit points gives 0.3 for each slot.
        float currentStoragePercentage = hitPoints / CalcMaxHitPoints();
        for (int i = 0; i < (int)DECurrencyType.Num; i++)
        {
            if (storages[i] != null)
                storages[i].TakeHit(currentStoragePercentage);
        }
    }

    /// <summary>
    /// Obtain the starting amounts of gold / lifeForce
    /// </summary>
    public void ObtainStartingAmounts()
    {
        for (int i = 0; i < (int)DECurrencyType.Num; i++)
        {
            if (storages[i] != null)
                storages[i].ObtainStartingAmount();
        }
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);

        // The if/else below binds to this check, so buildings with no life force capacity get no
        // life force row.
        if (GetMaxStorage(DECurrencyType.LifeForce) > 0)
            if (forUpgrade)
            {
                int current = this.spreadsheet.maxStorage;

                level++;

                // Reads the next level's capacity by raising level briefly; e.g. 1000 now and 1500
                // next shows 1000, the prefix string, then + 500.
                int next = this.spreadsheet.maxStorage;

                level--;

                addContentLine(Priralin.UIText.Get("life_force"), delegate
                {
                    return current.ToString() + "#FFFF00FF" + " + " + (next - current).ToString();
                }, false);
            }
            else
            {
                // The delegate reads stored and maximum amounts when the grid asks, so the row
                // tracks deposits and withdrawals.
                addContentLine(Priralin.UIText.Get("life_force"), delegate
                {
                    return GetUnitsStored(DECurrencyType.LifeForce) + " / " + GetMaxStorage(DECurrencyType.LifeForce);
                }, false);
            }

        if (GetMaxStorage(DECurrencyType.Currency0) > 0)
            if (forUpgrade)
            {
                int current = this.spreadsheet.maxStorage;

                level++;

                int next = this.spreadsheet.maxStorage;

                level--;

                addContentLine(Priralin.UIText.Get("silver"), delegate
                {
                    return current.ToString() + "#FFFF00FF" + " + " + (next - current).ToString();
                }, false);
            }
            else
            {
                addContentLine(Priralin.UIText.Get("silver"), delegate
                {
                    return GetUnitsStored(DECurrencyType.Currency0) + " / " + GetMaxStorage(DECurrencyType.Currency0);
                }, false);
            }
    }
}
