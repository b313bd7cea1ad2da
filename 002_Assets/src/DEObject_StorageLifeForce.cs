/*
 * Defines a 3x3 storage building with only a LifeForce slot, created in the constructor so every
 * inherited storage method, save key and info row works on life force alone.
 */
using UnityEngine;

public class DEObject_StorageLifeForce : DEObject_Storage
{
	public DEObject_StorageLifeForce()
	{
		shape = new FShape_Rect(new Vector2(3,3));
        storages[(int)DECurrencyType.LifeForce] = new DECurrencyStorage(DECurrencyType.LifeForce, this);
	}

	public override string objectTypeId
	{
		get
		{
			return "storageLifeForce";
		}
	}

    public static string spreadsheetName
    {
        get
        {
            return "Spreadsheets/Structures/StorageLifeForce";
        }
    }

}
