/*
 * Silver storage building on a 3x3 footprint whose single storage slot holds Currency0 and points
 * back to this building as its owner.
 */
using UnityEngine;

public class DEObject_StorageSilver : DEObject_Storage {

    public DEObject_StorageSilver() {
        storages[0] = new DECurrencyStorage(DECurrencyType.Currency0, this);
    }

    public override string objectTypeId {
        get { return "storageSilver"; }
    }

    public static string spreadsheetName {
        get { return "Spreadsheets/Structures/StorageSilver"; }
    }

    public override Vector2 gridArea {
        get { return new Vector2(3, 3); }
    }
} 
