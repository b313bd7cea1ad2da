/*
 * Provides a spreadsheet helper driven by a type id and an explicit level instead of a live
 * object. Configure, called by the two-argument constructor or directly, loads the spreadsheet and
 * checks the inputs. Changing the public level field later invalidates the base caches on the next
 * numeric get.
 */
using UnityEngine;

public class SpreadsheetHelper_Int : SpreadsheetHelper {

    /// <summary>
    /// Assigning this directly bypasses Configure's range check.
    /// </summary>
    public int level = 1;
    /// <summary>
    /// The spreadsheet stays null until Configure runs, so getters return defaults until then.
    /// </summary>
    public SpreadsheetHelper_Int() {
        
    }

    public SpreadsheetHelper_Int(string objectTypeId, int level) {
        Configure(objectTypeId, level);
    }

    public override int GetLevel() {
        return level;
    }

    /// <summary>
    /// Both fields are assigned even when validation fails. The method returns false and logs if
    /// the spreadsheet is null or the level is outside 0 to 100. Levels 21 to 100 pass here but are
    /// clamped to LVL20 with a warning at lookup.
    /// </summary>
    public bool Configure(string objectTypeId, int level) {

        this.rawSpreadsheet = SpreadsheetCache.Get(objectTypeId);
        this.level = level;

        if(this.rawSpreadsheet != null && level >= 0 && level <= 100) {
            return true;
        }
        else {
            DEDebug.LogError("SpreadsheetHelper_Int - invalid configuration.");
            return false;
        }
    }
}
