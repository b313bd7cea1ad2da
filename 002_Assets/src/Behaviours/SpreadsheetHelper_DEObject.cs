/*
 * Binds the level-aware spreadsheet helper to one DEObject. The constructor fetches the
 * spreadsheet from SpreadsheetCache by the object's type id. GetLevel and ToString read the object
 * live, so a change to obj.level invalidates the base class caches on the next numeric get, and
 * warnings name the object's type id.
 */
using UnityEngine;

public class SpreadsheetHelper_DEObject : SpreadsheetHelper {
    DEObject obj;

    public SpreadsheetHelper_DEObject(DEObject obj) {
        // With a null object, the error is logged and both obj and rawSpreadsheet stay unset.
        if (obj == null) {
            DEDebug.LogError("SpreadsheetHelper() - obj is null");
            return;
        }

        this.obj = obj;

        this.rawSpreadsheet = SpreadsheetCache.Get(obj.objectTypeId);

        // If the spreadsheet is null, the error is logged here and the inherited getters fall back
        // to their defaults.
        if(this.rawSpreadsheet == null) {
            SpreadsheetCache.Get(obj.objectTypeId);
            DEDebug.LogError("Couldn't load spreadsheet for objectTypeId " + obj.objectTypeId);
        }
    }

    /// <summary>
    /// This is read on every call, so the caches track the object's current level.
    /// </summary>
    public override int GetLevel() {
        return obj.level;
    }

    public override string ToString() {
        return obj.objectTypeId;
    }

}
