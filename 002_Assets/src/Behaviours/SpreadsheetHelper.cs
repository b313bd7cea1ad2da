/// <summary>
/// Helper for getting easy access to data stored in logic and sprite spreadsheets. It allows
/// support for level based spreadsheet data.
///
/// In the spreadsheet, a level is preceded by LVL eg. LVL0, LVL1, ...
/// 
/// eg.
/// 
/// ts   | LVL0  | LVL1  | level2 ...
/// hp100|  100  | 120   | 130
/// 
/// </summary>
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Subclasses set rawSpreadsheet and implement GetLevel. Every getter resolves a row against the
/// nearest LVLn column at or below that level. Only float and int results are cached, and those
/// caches hold only for the level recorded in cachedLevel.
/// </summary>
public abstract class SpreadsheetHelper {

    /// <summary>
    /// When this is null, FindBestAvailableColumn reports no column, so every typed getter returns
    /// its default without logging.
    /// </summary>
    public Priralin.Spreadsheet rawSpreadsheet;
    public abstract int GetLevel();

    /// <summary>
    /// Starting at -1 means the first GetFloat or GetInt call at any non-negative level fails the
    /// level check, rebuilds the caches and records the level.
    /// </summary>
    private int cachedLevel = -1;
    /// <summary>
    /// Keyed by row name only, so a value read at one level stays valid only until GetLevel returns
    /// something different from cachedLevel.
    /// </summary>
    private Dictionary<string, float> cachedFloats = new Dictionary<string, float>();
    /// <summary>
    /// Strings, bools, TimeSpans and vectors have no cache, so they are looked up in the
    /// spreadsheet on every call.
    /// </summary>
    private Dictionary<string, int> cachedInts = new Dictionary<string, int>();

    // This list only supports a maximum of 21 levels
    static string[] levelStrings = new string[] {
        "LVL0",  "LVL1", "LVL2", "LVL3", "LVL4", "LVL5", "LVL6", "LVL7", "LVL8", "LVL9",
        "LVL10", "LVL11", "LVL12", "LVL13", "LVL14", "LVL15", "LVL16", "LVL17", "LVL18", "LVL19",
        "LVL20"
    };
    



    // Update cached values if the level has changed
    private void ResetCache() {
        // New dictionaries replace the old ones, so every row is looked up again at the new level.
        cachedFloats = new Dictionary<string, float>();
        cachedInts = new Dictionary<string, int>();
        cachedLevel = this.GetLevel();
    }

    // SPREADSHEET
    // Lookup the best level available for a particular attribute in the spreadsheet. It
    // will go from the current level down to level 0 looking for a particular attribute.
    bool FindBestAvailableColumn(string row, out string best, bool warnIfNotFound) {

        if(this.rawSpreadsheet == null) {
            best = null;
            return false;
        }

        // Read once here, so the whole search uses one level even if a subclass's level changes
        // during the call.
        int level = this.GetLevel();

        // in case someone passes in a level that is too high, warn the user
        if (level >= levelStrings.Length) {
            // For example, level 25 logs this warning and then searches from LVL20 downward as if
            // the level were 20.
            DEDebug.LogWarning("Optimisation allows a maximum of " +  levelStrings.Length + " levels! The wrong data will be obtained.");
            level = levelStrings.Length - 1;
        }

        // Searching downward makes a row inherit from the highest lower level that defines it. For
        // example, at level 3, with the row set only in LVL0 and LVL2, the result is "LVL2". A
        // negative level skips this loop and the fallback below, so it always ends as not found.
        for (int i = level; i >= 0; i--) {

            // Find the row
            if (i < levelStrings.Length && rawSpreadsheet.ContainsKey(row, levelStrings[i])) {
                best = levelStrings[i];
                return true;
            }
        }

        // Well I tried. Search the whole sheet looking for any data in our column
        if (level == 0) {
            // This fallback runs only at level 0. It takes the lowest-numbered column that holds
            // the row, so a row set only in LVL2 and LVL5 resolves to "LVL2". At higher levels
            // nothing above the current level is ever consulted.
            for(int i = 0; i < levelStrings.Length; i++) {
                if(rawSpreadsheet.ContainsKey(row, levelStrings[i])) {
                    best = levelStrings[i];
                    return true;
                }
            }
        }

        // ToString is overridden by subclasses, so the message names the object type and the row.
        if (warnIfNotFound) {
            DEDebug.LogWarning("Couldn't locate data in spreadsheet: " + this.ToString() + "." + row);
        }
        best = null;
        return false;

    }

    // Check if a particular DEObject has a specific row set. 
    // It will start searching at best level and then work
    // down to level zero.
    // It will look for *any* level data in the spreadsheet
    public bool HasRow(DEObject obj, string row) {
        // This uses the given object's level rather than GetLevel. It clamps silently, logs
        // nothing, and ignores the float and int caches.
        int level = obj.level;
        if (level >= levelStrings.Length) {
            level = levelStrings.Length - 1;
        }

        for (int i = level; i >= 0; i--) {
            if (rawSpreadsheet.ContainsKey(row, levelStrings[i])) {
                return true;
            }
        }

        // Well I tried. Search the whole sheet looking for any data at all
        if(level == 0) {
            for(int i = 0; i < levelStrings.Length; i++) {
                if(rawSpreadsheet.ContainsKey(row, levelStrings[i])) {
                    return true;
                }
            }
        }

        return false;
    }

    // Wrappers for the various types supported by the Spreadsheet Class
    public float GetFloat(string row) {
        
        // Missing rows return 0 and log a warning.
        return this.GetFloat(row, 0f, true);
    }

    public float GetFloat(string row, float defaultValue) {
        return this.GetFloat(row, defaultValue, true);
    }

    public float GetFloat(string row, float defaultValue, bool warnIfDefaults) {

        // The cache is consulted only while the level is unchanged since the last ResetCache.
        if(this.cachedLevel == this.GetLevel()) {
            if(this.cachedFloats.ContainsKey(row)) {
                return this.cachedFloats[row];
            }

            float v = _GetFloat(row, defaultValue, warnIfDefaults);
            // The value is cached even when it is the default. A later call for the same row at
            // the same level returns that first result, whatever default or warning flag it
            // passes.
            this.cachedFloats.Add(row, v);
            return v;
        }
        // After the reset, cachedLevel equals GetLevel, so the recursive call takes the cached
        // branch and does not recurse again, provided GetLevel returns the same value both times.
        ResetCache();
      return GetFloat(row, defaultValue, warnIfDefaults);

    }
    /// <summary>
    /// This is the uncached lookup. The chosen column and the default are both passed on to the
    /// spreadsheet's own typed read.
    /// </summary>
    float _GetFloat(string row, float defaultValue, bool warnIfDefaults) {
        string bestLevel;
        if (FindBestAvailableColumn(row, out bestLevel, warnIfDefaults)) {
            return this.rawSpreadsheet.GetFloat(row, bestLevel, defaultValue);
        }

        return defaultValue;
    }

    public int GetInt(string row, int defaultValue) {
        return this.GetInt(row, defaultValue, true);
    }

    /// <summary>
    /// Caching works as in GetFloat, with a separate dictionary so the same row name can hold a
    /// float and an int independently.
    /// </summary>
    public int GetInt(string row, int defaultValue, bool warnIfDefaults) {

        if(this.cachedLevel == this.GetLevel()) {
            if(this.cachedInts.ContainsKey(row)) {
                return this.cachedInts[row];
            }

            int v = _GetInt(row, defaultValue, warnIfDefaults);
            this.cachedInts.Add(row, v);
            return v;
        }
        ResetCache();
        return GetInt(row, defaultValue, warnIfDefaults);
    }
    /// <summary>
    /// This is public, so callers can bypass the int cache, but it still searches levels through
    /// FindBestAvailableColumn.
    /// </summary>
    public int _GetInt(string row, int defaultValue, bool warnIfDefaults) {

        string bestLevel;
        if (FindBestAvailableColumn(row, out bestLevel, warnIfDefaults)) {
            return this.rawSpreadsheet.GetInt(row, bestLevel, defaultValue);
        }

        return defaultValue;
    }

    // null when the row isn't there
    public string GetString(string row) {
        // The warning flag is false, so an absent row quietly yields null.
        return GetString(row, null, false);
    }

    public string GetString(string row, string defaultValue) {
        return GetString(row, defaultValue, true);
    }
    /// <summary>
    /// This is not cached: each call repeats the column search.
    /// </summary>
    public string GetString(string row, string defaultValue, bool warnIfDefaults) {
        string bestLevel;
        if (FindBestAvailableColumn(row, out bestLevel, warnIfDefaults)) {
            return this.rawSpreadsheet.GetString(row, bestLevel, defaultValue);
        }

        return defaultValue;
    }

    public bool GetBool(string row, bool defaultValue) {
        return this.GetBool(row, defaultValue, true);
    }

    /// <summary>
    /// A missing column or a null spreadsheet returns defaultValue. Otherwise the spreadsheet's
    /// GetBool decides, given the same default.
    /// </summary>
    public bool GetBool(string row, bool defaultValue, bool warnIfDefaults) {
        string bestLevel;
        if (FindBestAvailableColumn(row, out bestLevel, warnIfDefaults)) {
            return this.rawSpreadsheet.GetBool(row, bestLevel, defaultValue);
        }

        return defaultValue;
    }

    public System.TimeSpan GetTimeSpan(string row, System.TimeSpan defaultValue) {
        return GetTimeSpan(row, defaultValue, true);
    }
    /// <summary>
    /// This resolves the column the same way as the other getters. The cell itself is parsed by the
    /// spreadsheet's GetTimeSpan.
    /// </summary>
    public System.TimeSpan GetTimeSpan(string row, System.TimeSpan defaultValue, bool warnIfDefaults) {

        string best;
        if (FindBestAvailableColumn(row, out best, warnIfDefaults)) {
            return rawSpreadsheet.GetTimeSpan(row, best, defaultValue);
        }
        return defaultValue;
    }

    /// <summary>
    /// The cell is read as text and parsed by DEMath.TryParse. The default is returned when the
    /// column is missing, the cell is null or parsing fails. With warnIfDefaults set, a missing row
    /// logs twice: once in FindBestAvailableColumn and once below.
    /// </summary>
    public Vector2 GetVector2(string row, Vector2 defaultValue, bool warnIfDefaults) {

        string table;
        if (FindBestAvailableColumn(row, out table, warnIfDefaults)) {
            string raw = rawSpreadsheet.GetString(row, table, (string)null);
            if(raw != null) {
                Vector2 v;
                if(DEMath.TryParse(raw, out v)) {
                    return v;
                }
            } 
        }

        // Just in case someone tries to get a vector value from a row that doesn't exist.
        if (warnIfDefaults) {
            DEDebug.LogWarning("Unable to read row '" + row + "' from spreadsheet " + this.ToString());
        }
        return defaultValue;
    }

    #region Proxies





    /// <summary>
    /// Each proxy reads one fixed row name with its own default. A third argument of false silences
    /// the missing-row warning, and overloads without it warn.
    /// </summary>
    public bool allowExtendedIdle { get { return GetBool("allowExtendedIdle", true, false); } }
    public bool allowMultipleSelection { get { return GetBool("allowMultipleSelection", false, false); } }
    public bool allowRepositioning { get { return GetBool("allowRepositioning", true, false); } }
    public bool allowUnitDeployment { get { return GetBool("allowUnitDeployment", false, false); } }
    public bool allowDeployAnywhere { get { return GetBool("allowDeployAnywhere", false, false); } }
    /// <summary>
    /// This is built from baseResourcePath, so a missing base path gives "*invalid*Atlas" and logs
    /// the base path warning.
    /// </summary>
    public string atlasPath { get { return this.baseResourcePath + "Atlas"; } }
    public float attackRange { get { return GetFloat("attackRange", 0.5f, true); } }
    public float attackRangeMin { get { return GetFloat("attackRangeMin", 0.5f, true); } }
    /// <summary>
    /// The two-argument GetString warns when the row is missing.
    /// </summary>
    public string baseResourcePath { get { return GetString("baseResourcePath", "*invalid*"); } }
    public int bombDamage { get { return GetInt("bombDamage", 400); } }
    public int capacity { get { return GetInt("capacity", 0); } }
    public float collisionRadius { get { return GetFloat("collisionRadius", 0.5f); } }
    public int currencyACost { get { return GetInt("currencyACost", 0, false); } }
    public int currencyBCost { get { return GetInt("currencyBCost", 0, false); } }
    public int currencyPCost { get { return GetInt("currencyPCost", 0, false); } }
    public int cyclesPerShot { get { return GetInt("cyclesPerShot", 60, false); } }
    public int costToRearm { get { return GetInt("costToRearm", 999999999, true); } }                   // Set high so its an unlikely default value     
    public int damagePerAttack { get { return GetInt("damagePerAttack", 10); } }
    public int damagePerSecond { get { return GetInt("damagePerSecond", 9); } }
    /// <summary>
    /// This resolves descriptionTextId first, which may be null when its row is absent, and then
    /// passes it to UIText.Get.
    /// </summary>
    public string description { get { return Priralin.UIText.Get(this.descriptionTextId); } }                      // Fetch text directly from UIText system
    public string descriptionTextId { get { return GetString("descriptionTextId", null); } }
    public string deploymentEffect { get { return GetString("deploymentEffect", "unit_deployment_ring", false); } }
    public string deploymentAudioId { get { return GetString("deploymentAudioId", "ui_unit_deploy", false); } }
    public bool displayLevelInInfo { get { return GetBool("displayLevelInInfo", true, false); } }
    public bool displayHealthBar { get { return GetBool("displayHealthBar", true, false); } }
    public string dieAudioId { get { return GetString("dieAudioId", "game_unit_destroyed", false); } }
    public bool dontRenderSprite { get { return GetBool("dontRenderSprite", false, false); } }
    public bool explodeWhenDestroyed { get { return GetBool("explodeWhenDestroyed", true, false); } }
    public string floorHealthy { get { return GetString("floorHealthy", null, false); } }
    public string floorDestroyed { get { return GetString("floorDestroyed", null, true); } }
    public int healingPerCycle { get { return GetInt("healingPerCycle", 50); } }
    public int healingPerSecond { get { return GetInt("healingPerSecond", 50); } }
    public int housingSpace { get { return GetInt("housingSpace", 0, false); } }
    public string icon { get { return GetString("icon", string.Empty, false); } }
    public bool ignoreConnectivity { get { return GetBool("ignoreConnectivity", false, false); } }
    public string materialPath { get { return this.baseResourcePath + "Material"; } }
    public int maxHitpoints { get { return GetInt("maxHitpoints", 100); } }
    public int maxLevel { get { return GetInt("maxLevel", 1, false); } }
    public int maxStorage { get { return GetInt("maxStorage", 100); } }
    /// <summary>
    /// This converts the per-second speed into a per-cycle step by dividing by 60. For example,
    /// speed 3 gives 0.05, and the default speed of 1 gives about 0.0167.
    /// </summary>
    public float movementPerCycle { get {return speed / 60f; } }
    public string niceName { get { return Priralin.UIText.Get(this.niceNameTextId); } }                          // Fetch text directly from UIText system
    public string niceNameTextId { get { return GetString("niceNameTextId", null); } }
    public int productionPerHour { get { return GetInt("productionPerHour", 0); } }
    public bool requiresBuilderToBuild { get { return GetBool("requiresBuilderToBuild", true, false); } }
    public float retreatShootMaxTime { get { return GetFloat("retreatShootMaxTime", 4.0f, false); } }
    public string scaffoldingSprite { get { return GetString("scaffoldingSprite", "scaffold0", true); } }
    /// <summary>
    /// With the default, this yields "Atlases/Structures/structures0Atlas".
    /// </summary>
    public string scaffoldingAtlas { get { return GetString("scaffoldingAtlas", "Atlases/Structures/structures0", false) + "Atlas"; } }
    /// <summary>
    /// This reads the same "scaffoldingAtlas" row as scaffoldingAtlas and differs only in the
    /// appended suffix. The default gives "Atlases/Structures/structures0Material".
    /// </summary>
    public string scaffoldingMaterial { get { return GetString("scaffoldingAtlas", "Atlases/Structures/structures0", false) + "Material"; } }
    public Vector2 scaffoldingOffset { get { return GetVector2("scaffoldingOffset", Vector2.zero, false); } }
    public string projectileTypeId { get { return GetString("projectileTypeId", null, false); } }
    public bool protectShelteredUnits { get { return GetBool("protectShelteredUnits", true, false); } }
    public bool shakeCameraEffect { get { return GetBool("shakeCameraEffect", true, false); } }
    public float speed { get { return GetFloat("speed", 1f); } }
    public int spotShadowSizePixels { get { return GetInt("spotShadowSizePixels", 35, false); } }
    public string spriteAnim { get { return GetString("spriteAnim", null, false); } }
    public string spriteName { get { return GetString("spriteName", null, false); } }
    public string spritePrefix { get { return GetString("spritePrefix", string.Empty, false); } }
    public string structureDestroyedEffect { get { return GetString("structureDestroyedEffect", "Effects/BuildingDestroyed_Medium", false); } }
    public System.TimeSpan timeToTrain { get { return GetTimeSpan("timeToTrain", new System.TimeSpan(100, 0, 0, 0, 0)); } }          // Overly long default time so its an unlikely value
    /// <summary>
    /// Missing rows fall back silently because the warning flag is false.
    /// </summary>
    public System.TimeSpan timeToBuildOrUpgrade { get { return GetTimeSpan("timeToBuildOrUpgrade", new System.TimeSpan(0, 0, 0, 15, 0), false); } }                                      // Default 15 seconds
    public string upgradeAudioId { get { return GetString("upgradeAudioId", "ui_structure_upgrade"); } }
    public bool useGrassCarpet { get { return GetBool("useGrassCarpet", true, false); } }
    public bool useScaffolding { get { return GetBool("useScaffolding", true, false); } }
    public bool useSpotShadow { get { return GetBool("useSpotShadow", false, false); } }
    public string weaponTextId { get { return GetString("weaponTextId", null, false); } }
    public string weaponSecondaryTextId { get { return GetString("weaponSecondaryTextId", null, false); } }
    public bool attackBreakLoopWait { get { return GetBool("attackBreakLoopWait", true, false); } }
    public float zOffsetTweak { get { return GetFloat("zOffsetTweak", 0f, false); } }

    #endregion Proxies
}
