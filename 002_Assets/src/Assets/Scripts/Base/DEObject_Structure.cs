/*
 * Base class for buildings on the tile map. It snaps a building's footprint to the grid and marks
 * the footprint's cells in the world's navigation grid. It runs timed construction and upgrades:
 * upgrading and upgradeStartTime are set when paid, the world clock is checked each Update, and
 * FinishUpgrade raises the level. It handles "upgrade", "moveStructure" and "finishUpgrade"
 * messages, saves and restores the upgrade state, and stores half-tile positions compactly. It
 * also finds the network power of nearby connection tiles and caches it, and it claims or lays a
 * ring of connection tiles for buildings whose spreadsheet asks for one.
 */
using Priralin;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public abstract class DEObject_Structure : DEObject {

    /// <summary>
    /// Set whenever position or enabled state changes; cleared once UpdateNavigationGrid has
    /// written this footprint into world.navigationGrid. Another structure sets it here when it
    /// overwrites our cells, so we rewrite them on a later update.
    /// </summary>
    public bool _navigationGridNeedsUpdate = true;
    /// <summary>
    /// Dirty flag for _cnCachedNetworkPower; GetNetworkPower recomputes only while it is set.
    /// </summary>
    protected bool _cnNeedsUpdate = true;

    protected bool _upgrading = false;
    /// <summary>
    /// Set by StartRecoveringHitpoints and cleared by Update_RecoverHitpoints once hitpoints reach
    /// the maximum.
    /// </summary>
    private bool recoveringHitpoints = false;
    /// <summary>
    /// Shared by all structures and keyed by objectTypeId hash plus level, so the atlas search in
    /// _GetSpriteIdForCurrentLevel runs once per type and level.
    /// </summary>
    private static Dictionary<int, string> spriteIdForLevelCache = new Dictionary<int, string>();

    /// <summary>
    /// Last enabled state written to the navigation grid; a change from it forces a rewrite.
    /// </summary>
    protected bool _navigationGridWasOn = false;
    protected DateTime upgradeStartTime;
    /// <summary>
    /// Frames left before the cached network power is marked dirty; 0 means no pending
    /// invalidation.
    /// </summary>
    private int Update_NetworkConnection_Timer = 0;
    private int _cnCachedNetworkPower;

    public bool upgrading {
        get { return _upgrading; }
    }

    public virtual bool isDefensive {
        get { return false; }
    }

    public virtual bool allowBuildMultiple {
        get { return false; }
    }

    public virtual bool canCoExistWithConnection {
        get { return false; }
    }

    public bool surroundWithConnections {
        // Read from the spreadsheet, defaulting to false; when true the building must have a
        // one-tile ring of connections laid around it.
        get { return spreadsheet.GetBool("surroundWithConnections", false); }
    }

    public virtual bool isNavigable {
        get { return false; }
    }

    public abstract Vector2 gridArea {
        get;
    }

    public override FShape_Rect outerBounds {
        // Rectangle centred on position2D with the footprint size, used for overlap and area
        // queries.
        get { return new FShape_Rect(position2D, gridArea); }
    }

    public override bool isSavedWithGameState {
        get { return true; }
    }

    public DEObject_Structure() {
        
        // Footprints must be whole tiles, because AlignToGrid and the tile-corner arithmetic below
        // assume integer sizes.
        if(!DE.IsRound(gridArea.x) || !DE.IsRound(gridArea.y)) {
            DEDebug.LogError("Object " + this + " has non-round grid area");
        }
    }

    public Vector2 topLeftTile {
        get { 
            // Centre of the top-left tile: for a 3x3 at (4.5, 4.5), 4.5 - 1.5 + 0.5 = 3.5.
            return position2D - new Vector2(gridArea.x / 2f, gridArea.y / 2f) + new Vector2(0.5f, 0.5f);
        }
    }

    public Vector2 bottomRightTile {
        get { 
            // Centre of the bottom-right tile: for a 3x3 at (4.5, 4.5), 4.5 + 1.5 - 0.5 = 5.5.
            return position2D + new Vector2(gridArea.x / 2f, gridArea.y / 2f) - new Vector2(0.5f, 0.5f);
        }
    }

    public override void AlignToGrid() {
        Vector2 pos = this.position2D;
        // Odd sizes centre on a tile (x.5) and even sizes on a tile edge (whole number); for width
        // 3 and x = 4.2, Round(4.7) - 0.5 gives 4.5.
        if(gridArea.x % 2 != 0) {
            pos.x = DE.Round(pos.x + .5f) - .5f;
        } else {
            pos.x = DE.Round(pos.x);
        }
        if(gridArea.y % 2 != 0) {
            pos.y = DE.Round(pos.y + .5f) - .5f;
        } else { 
            pos.y = DE.Round(pos.y);
        }        
        this.SetPosition(pos);
    }

    // returns the time spent upgrading this level
    public TimeSpan timeUpgrading {
        get {
            TimeSpan timeDiff;
            if(upgrading) {
                timeDiff = world.now.Subtract(upgradeStartTime);
            } else {
                timeDiff = new TimeSpan(0);
            }
            // A start time later than world.now, for example after a clock change, is clamped to
            // zero rather than counting as negative progress.
            if(timeDiff.TotalSeconds < 0) {
                timeDiff = new TimeSpan(0);
            }
            return timeDiff;
        }
    }

    // returns the time that's left before this level's upgrade is complete
    public TimeSpan timeLeftToUpgrade {
        get {
            // Can go negative once the upgrade time has passed; Update treats zero or below as
            // complete.
            TimeSpan left = GetUpgradeTime(level + 1).Subtract(timeUpgrading);
            return left;
        }
    }

    public float upgradePercentage {
        get {
            // Fraction done, clamped to 0..1: with 100 s total and 25 s left it gives 1 - 0.25 =
            // 0.75.
            float p = 1 - (float) (timeLeftToUpgrade.TotalSeconds / GetUpgradeTime(level + 1).TotalSeconds);
            if(p < 0) p = 0;
            if(p > 1) p = 1;
            return p;
        }
    }

    /// <summary>
    /// The spreadsheet is read while _level holds the requested level, and then the real level is
    /// put back, so callers get the duration for any level without changing this object.
    /// </summary>
    public TimeSpan GetUpgradeTime(int level) {
        int actual = this._level;
        this._level = level;
        TimeSpan upgradeTime = spreadsheet.timeToBuildOrUpgrade;
        this._level = actual;
        return upgradeTime;
    }

    public override void Update() {
        base.Update();
        if(upgrading) {
            if(timeLeftToUpgrade.TotalSeconds <= 0) {
                // FinishUpgrade may remove this object (a subclass override could), so the rest of
                // the update is skipped in that case.
                FinishUpgrade();
                if(_markedAsRemoved)
                    return;
            }
        }
        UpdateNavigationGrid();
        UpdateNetworkConnection();

        // Hitpoints regain one step per update until full, as set by StartRecoveringHitpoints.
        if(this.recoveringHitpoints)
            this.Update_RecoverHitpoints();
    }

    private void Update_RecoverHitpoints() {
        int maxHP = CalcMaxHitPoints();
        // Step is maxHP / 300 with a floor of 1, so a 1200 HP building gains 4 per update and is
        // full after 300 updates; the last step is capped at maxHP.
        int recoveryBoost = maxHP / 300;
        // Hard code 300 for now (5 min)
        if(recoveryBoost < 1) recoveryBoost = 1;
        if(hitPoints + recoveryBoost >= maxHP) {
            this.hitPoints = maxHP;
            this.recoveringHitpoints = false;
        } else {
            this.hitPoints += recoveryBoost;
        }
    }

    public virtual void StartRecoveringHitpoints() {
        this.recoveringHitpoints = true;
    }

    protected virtual void FinishUpgrade() {
        if(upgrading) {
            // Level goes up first so CalcMaxHitPoints and the messages use the new level; reaching
            // level 1 means the first build is done rather than an upgrade.
            level++;
            _upgrading = false;
            this.hitPoints = CalcMaxHitPoints();
            if(this.level == 1) {
                UserMessages.Report(UIText.Get("construction_complete", this.spreadsheet.niceName));
            } else {
                UserMessages.Report(UIText.Get("upgrade_complete", this.spreadsheet.niceName, this.level.ToString()));
            }
        }
    }

    public void UpdateNavigationGrid() {
        // A destroyed building (hitpoints 0 or below) frees its tiles in the navigation grid.
        UpdateNavigationGrid(this.hitPoints > 0);
    }

    public virtual void UpdateNavigationGrid(bool enabled) {
        // A change of enabled state forces a rewrite even when nothing else has changed.
        if(enabled != _navigationGridWasOn) {
            _navigationGridNeedsUpdate = true;
        }
        if(_navigationGridNeedsUpdate == false || Map.IsWithinBounds(this) == false || world == null || world.navigationGrid == null) {
            return;
        }

        // connections can co-exist with a object on top of it, in that case the object that co-exists
        // is in control of the navigation grid thing, not the connection.
        if(canCoExistWithConnection) {
            // When a connection lies under a building that can co-exist with one, the grid cells
            // are left alone and the flags are only updated as if written.
            List<DEObject_Connection> connections = world.GetObjectsInArea<DEObject_Connection>(outerBounds);
            if(connections != null && connections.Count > 0) {
                _navigationGridWasOn = enabled;
                _navigationGridNeedsUpdate = false;
                return;
            }
        }

        DEObject_Structure setTo = enabled ? this : null;
        // The bounding rect corners fall on tile edges, so the exclusive loops cover each
        // footprint tile once: a 3x3 centred at 4.5 spans 3..6 and visits tiles 3, 4 and 5.
        FShape_Rect bounds = FShape_Rect.CreateBoundingRect(shape);
        int x1 = (int) bounds.topLeft.x;
        int y1 = (int) bounds.topLeft.y;
        int x2 = (int) bounds.bottomRight.x;
        int y2 = (int) bounds.bottomRight.y;
        for(int x = x1; x < x2; x++) {
            for(int y = y1; y < y2; y++) {
                // The grid is stored row by row, 50 tiles per row.
                int index = y * 50 + x;
                DEObject_Structure cur = world.navigationGrid[index];
                if(cur != null && cur != this) {
                    // A different structure whose cell is overwritten is flagged, so it reclaims
                    // its cells on its next update if it is still there.
                    cur._navigationGridNeedsUpdate = true;
                }
                world.navigationGrid[index] = setTo;
            }
        }
        _navigationGridNeedsUpdate = false;
        _navigationGridWasOn = enabled;
    }

    public override bool ProcessMessage(DEObjectData message) {
        // An upgrade request passes, in order, the high command level check, the builder check and
        // the already-upgrading check before any currency is taken.
        if(message.GetString("id") == "upgrade") {
            DEObject_HighCommand highCommand = world.RetrieveFirst<DEObject_HighCommand>();
            if(highCommand == null) {
                UserMessages.ReportId("cannot_upgrade_high_command_not_found");
                return false;
            }
            if(!highCommand.CanUpgrade(this.objectTypeId, this.level + 1)) {
                UserMessages.ReportId("high_command_upgrade_required");
                return false;
            }
            if(!world.HasBuildersToBuildOrUpgrade(this)) {
                UserMessages.ReportId("not_enough_builders");
                return false;
            }
            if(!this.upgrading) {
                // Level is raised for a moment so the deduction charges the price of the next
                // level, then lowered again before the timer starts.
                this._level++;
                bool paid = world.DeductCurrencyForBuildOrUpgrade(this);
                if(paid) {
                    this._level--;
                    this.StartUpgrading();
                    if(this.upgrading) {
                        // An upgrade with zero duration finishes at once, in the same message.
                        if(this.timeLeftToUpgrade.TotalSeconds <= 0) {
                            this.FinishUpgrade();
                        }
                    }
                    return true;
                }
                // When payment fails the level is stepped back down and the request is refused.
                this.level--;
                return false;
            } else {
                UserMessages.ReportId("structure_already_upgrading");
                return false;
            }
        } else if(message.GetString("id") == "moveStructure") {
            Vector2 oldPosition = this.position2D;
            // The move is tried at the new position and undone if the building cannot stand there.
            SetPosition(message.GetVector2("position"));
            if(CanExistAtCurrentPosition()) {
                _cnNeedsUpdate = true;
                this.RestoreHitpoints();
                // After a valid move, hitpoints are refilled, the connection ring is rebuilt if
                // needed, and all network power caches are invalidated; the result of the ring
                // step is the message's result.
                bool built = SurroundWithConnectionsIfNecessary();
                world.InvalidateNetworkPowerCaches();
                return built;
            } else {
                DEDebug.LogError("Structure can't exist at location!");
                this.SetPosition(oldPosition);
                return false;
            }
        } else if(message.GetString("id") == "finishUpgrade" && this.upgrading) {
            // The premium cost comes from the remaining hours; when it cannot be paid the player
            // sees the cost, worded as build or upgrade depending on whether level is still 0.
            if(this.CanFinishUpgradeNow() && world.DeductRunes(this.ComputeRunesForFinishingUpgradeNow())) {
                this.FinishUpgrade();
                return true;
            } else {
                string text = this.level == 0 ? "crystals_needed_for_build" : "crystals_needed_for_upgrade";
                UserMessages.Report(UIText.Get(text, this.ComputeRunesForFinishingUpgradeNow().ToString()));
                return false;
            }
        } else {
            return base.ProcessMessage(message);
        }
    }

    public override void SetPosition(Vector2 pos) {
        base.SetPosition(pos);
        // Any move dirties both the navigation footprint and the cached network power.
        _navigationGridNeedsUpdate = true;
        _cnNeedsUpdate = true;
    }

    public bool CanFinishUpgradeNow() {
        return world.runes >= this.ComputeRunesForFinishingUpgradeNow();
    }

    public int ComputeRunesForFinishingUpgradeNow() {
        return DECurrencyCalculator.TimeToPremiumCurrency(this.timeLeftToUpgrade.TotalHours);
    }

    public bool CanExistAtCurrentPosition() {
        // There are three ways to be accepted: no overlap at all, a connection ring that can be
        // laid with only connections underneath, or a building that can co-exist with connections
        // standing over nothing but connections.
        if(world != null && Map.IsWithinBuildableBounds(this)) {   
            if(this.surroundWithConnections == false && world.HasOverlappingStructures(this) == false) {
                return true;
            }
            if(this.surroundWithConnections == true && this.HasNonConnectionOverlappingStructures() == false && this.CanBuildRequiredConnections()) {
                return true;
            } 
            if(this.canCoExistWithConnection && this.HasNothingOrOnlyConnectionsUnderneath()) {
                return true;
            }
        }
        return false;
    }

    private bool HasNonConnectionOverlappingStructures() {
        // True when anything other than this object or a connection overlaps the footprint.
        List<DEObject_Structure> structures = world.GetObjectsInArea<DEObject_Structure>(this.outerBounds);
        if(structures != null) {
            for(int i = 0; i < structures.Count; i++) {
                DEObject_Structure str = structures[i];
                if(str == this)
                    continue;
                if(str is DEObject_Connection == false)
                    return true;
            }
        }
        return false;
    }

    private bool HasNothingOrOnlyConnectionsUnderneath() {
        // The reverse test: true when every overlapping object other than this one is a
        // connection, including when there are none.
        List<DEObject_Structure> structures = world.GetObjectsInArea<DEObject_Structure>(this.outerBounds);
        for(int i = 0; structures != null && i < structures.Count; i++) {
            if(structures[i] == this)
                continue;
            if(structures[i] is DEObject_Connection == false)
                return false;
        }
        return true;
    }

    public void StartUpgrading() {
        this._upgrading = true;
        // The clock starts from world.now; timeUpgrading and timeLeftToUpgrade are both measured
        // from this value.
        this.upgradeStartTime = world.now;
    }

    public override DEObjectData Save() {
        DEObjectData o = base.Save();
        if(upgrading) {
            o.SetBool("upgrading", upgrading);
            o.SetString("upgradeStartTime", ServerTime.DateTimeToString(upgradeStartTime));
        }

        // Positions on tile halves -- eg: 2.5, 3.5, etc. -- are stored as doubled integers.
        Vector2 pos = position2D;
        // Only positions on tile halves within 0..100 on both axes are compacted; others keep the
        // default "pos" entry from base.Save.
        if(
            (Mathf.Abs(pos.x % 1f - .5f) < 0.0001f) &&
            (Mathf.Abs(pos.y % 1f - .5f) < 0.0001f) &&
            pos.x >= 0f && pos.x <= 100f && 
            pos.y >= 0f && pos.y <= 100f) {
            // For example (2.5, 3.5) is saved as pos__XT2 = 5 and pos__YT2 = 7.
            int newX = (int) (pos.x * 2f);
            int newY = (int) (pos.y * 2f);
            // Save only the SnappedToHalvesPos
            o.RemoveKey("pos");
            o.SetInt("pos__XT2", newX);
            o.SetInt("pos__YT2", newY);
        }
        return o;
    }

    public override bool Restore(DEObjectData data) {
        if(data.ContainsKey("pos__XT2")) {
            // Halving the saved integers gives back the half-tile position, for example 5 and 7
            // back to (2.5, 3.5). It is applied before base.Restore runs.
            Vector2 pos = new Vector2(data.GetInt("pos__XT2") * .5f, data.GetInt("pos__YT2") * .5f);
            this.SetPosition(pos);
        }

        if(base.Restore(data) == false) {
            return false;
        }
        DateTime upgradeStartTime;
        // Upgrade state is restored only when both keys exist and the start time parses; otherwise
        // the structure keeps its default upgrading values.
        if(data.ContainsKey("upgrading") && data.ContainsKey("upgradeStartTime") && ServerTime.ParseDateTimeFromString(data.GetString("upgradeStartTime"), out upgradeStartTime)) {
            this._upgrading = data.GetBool("upgrading");
            this.upgradeStartTime = upgradeStartTime;
        }
        return true;
    }

    public override void Shutdown() {
        // The footprint is cleared from the navigation grid before the base shutdown.
        UpdateNavigationGrid(false);
        base.Shutdown();
    }

    public override void TakeHit(float points, Vector2 hitDirection, DEObject attacker) {
        base.TakeHit(points, hitDirection, attacker);
        if(points > 0) {
            AudioManager.Play("game_structure_take_hit", this);
        }
        // The battle summary is updated on every hit, including hits of zero points, which play no
        // sound.
        world.battleSummary.SetStructureHitpoints(this);
    }

    public override bool HasMaxQuantityBeenReached() {
        DEObject_HighCommand highCommand = world.RetrieveFirst<DEObject_HighCommand>();
        // Without a high command the limit is reported as not reached.
        if(highCommand == null) {
            DEDebug.LogError("Unable to find high command");
            return false;
        }

        int maxCannons = highCommand.MaxNumberOfObjects(this.objectTypeId);
        int built = world.CountObjectsWithId(this.objectTypeId);

        // For example 2 built against a maximum of 2 counts as reached.
        return built >= maxCannons;
    }

    public override string GetShopWindowText() {
        return spreadsheet.niceName + "\n" + GetBottomWindowText();
    }

    /// <summary>
    /// The bottom window text reads "2/8", or "1/2", in normal cases. If the max quantity is
    /// reached, it attempts to give a string such as "Upgrade HQ to level 9 to unlock more".
    /// </summary>
    public string GetBottomWindowText() {
        DEObject_HighCommand highCommand = world.RetrieveFirst<DEObject_HighCommand>();
        if(highCommand == null) {
            DEDebug.LogError("Unable to find high command");
            return null;
        }

        int maxCannons = highCommand.MaxNumberOfObjects(this.objectTypeId);
        int built = world.CountObjectsWithId(this.objectTypeId);

        string name = spreadsheet.niceName;
        if(name == null || name.Length == 0) {
            name = this.objectTypeId;
        }
        string b = built.ToString() + "/" + maxCannons.ToString();
        // At the limit the "2/2" count is replaced: a negative level from the high command means
        // no more can ever be unlocked, otherwise the message names the required level.
        if(built >= maxCannons) {
            int levelWhenMoreIsAvailable = highCommand.LevelWhenMoreIsAvailable(this.objectTypeId);
            if(levelWhenMoreIsAvailable < 0) {
                b = UIText.Get("max_quantity_reached");
            } else {
                b = UIText.Get("high_command_level_n_required", levelWhenMoreIsAvailable.ToString());
            }
        }

        return b;
    }

    public string GetBaseSpriteId() {
        return spreadsheet.spritePrefix + "_L_";
    }

    public UITextureAtlas GetTextureAtlas() {
        string atlasPath = spreadsheet.atlasPath;
        UITextureAtlas atlas = TextureAtlasCache.Get(atlasPath);
        if(atlas == null) {
            DEDebug.LogError("Unable to find atlas " + spreadsheet.atlasPath);
        }
        return atlas;
    }

    public string GetSpriteIdForCurrentLevel() {
        // The key adds the type's string hash to the level, and any later change to spriteName or
        // to the atlas contents is not seen for a key that is already cached.
        int cacheKey = this.objectTypeId.GetHashCode() + this.level;
        if(spriteIdForLevelCache.ContainsKey(cacheKey)) {
            return spriteIdForLevelCache[cacheKey];
        }
        string result = _GetSpriteIdForCurrentLevel();
        spriteIdForLevelCache[cacheKey] = result;
        return result;
    }

    private string _GetSpriteIdForCurrentLevel() {
        // A fixed sprite name in the spreadsheet overrides the per-level lookup.
        string s = spreadsheet.spriteName;
        if(s != null && s.Length > 0) {
            return s;
        }
        string c = GetBaseSpriteId() + level;
        UITextureAtlas atlas = this.GetTextureAtlas();
        if(atlas == null) {
            GetTextureAtlas(); // useful for breakpoint
            return c;
        }
        int testLevel = level;
        // Searches downward for the newest level that has a sprite: at level 5 with sprites only
        // up to L_3 it returns prefix_L_3.
        while(atlas.FindSprite(c) == null && testLevel > 0) {
            testLevel--;
            c = spreadsheet.spritePrefix + "_L_" + testLevel;
        }
        // A building at level 0 (under construction) with no L_0 sprite falls back to L_1 when
        // that sprite exists.
        if(testLevel == 0 && atlas.FindSprite(c) == null) { // construction-under-way image
            string s1 = spreadsheet.spritePrefix + "_L_1";
            if(atlas.FindSprite(s1) != null) {
                 c = s1;
            }
        }
        return c;
    }

    public override string ToString() {
        string text = base.ToString();
        text += "timeUpgrading=" + timeUpgrading + "\n";
        text += "timeLeftToUpgrade=" + timeLeftToUpgrade + "\n";
        return text;
    }

    private int ComputeNetworkPower() {        
        // The high command counts as powered on its own, and so does any structure when no high
        // command exists.
        if(this is DEObject_HighCommand) {
            return 1;
        }
        DEObject_HighCommand hc = world.RetrieveFirst<DEObject_HighCommand>();
        if(hc == null) {
            return 1;
        }

        // Scan origin is two tiles left of and above the footprint; for a 3x3 at (4.5, 4.5) it is
        // (1.5, 1.5), and x, y run 0..6, covering a band two tiles wide around the building.
        Vector2 connUpperLeft = this.position2D - new Vector2(gridArea.x / 2f, gridArea.y / 2f) - new Vector2(1.5f, 1.5f);
        float xExtent = gridArea.x;
        float yExtent = gridArea.y;

        for(float x = 0; x < xExtent + 4f; x++) {
            for(float y = 0; y < yExtent + 4f; y++) {
                // can't be horz and vertical at the same time
                if((x < 2 && y < 2) ||
                   (x < 2 && y >= yExtent + 2) ||
                   (x >= xExtent + 2 && y < 2) ||
                   (x >= xExtent + 2 && y >= yExtent + 2)) {
                    continue;
                }
                Vector2 p = connUpperLeft + new Vector2(x, y);
                // Tiles outside the 50x50 map are ignored before the grid is indexed.
                if(p.x >= 0 && p.y >= 0 && p.x < 50f && p.y < 50f) {
                    DEObject_Connection conn = world.navigationGrid[Map.PositionToTileIndex(p)] as DEObject_Connection;
                    if(conn != null) {
                        int networkPower;
                        int networkSize;
                        conn.ComputeNetworkPowerAndSize(out networkPower, out networkSize);
                        // The first adjacent connection that belongs to a non-empty network
                        // decides the power; if none is found the result is 0.
                        if(networkSize > 0) {
                            return networkPower;
                        }
                    }
                }

            }
        }

        return 0;
    }

    public void InvalidateNetworkPowerCache(int framesFromNow) {
        // The cache is not cleared at once; UpdateNetworkConnection counts this many updates down
        // and then marks it dirty.
        Update_NetworkConnection_Timer = framesFromNow;
    }

    private void UpdateNetworkConnection() {
        if(Update_NetworkConnection_Timer > 0) {
            Update_NetworkConnection_Timer--;
            if(Update_NetworkConnection_Timer <= 0) {
                _cnNeedsUpdate = true;
            }
        }
    }

    public int GetNetworkPower() {
        if(_cnNeedsUpdate) {
            // The value is computed lazily on the first read after invalidation, and is 0 whenever
            // DE.isGC is not set.
            _cnCachedNetworkPower = DE.isGC ? ComputeNetworkPower() : 0;
            _cnNeedsUpdate = false;
        }
        return _cnCachedNetworkPower;
    }

    public bool IsConnectedToNetwork() {
        return GetNetworkPower() > 0;
    }

    public bool SurroundWithConnectionsIfNecessary() {
        // When no ring is required, or it cannot be laid, this returns true without building
        // anything.
        bool shouldDo = this.surroundWithConnections && this.CanBuildRequiredConnections();
        if(!shouldDo) {
            return true;
        }

        // The connections around us have to be swapped to our ownership.
        // In some cases (eg, a wake of four Guard Towers, the west guard
        // tower might be owned by a different guard tower region, so
        // we need to bully those connections over to our ownership.
        this.RemoveRelatedConnections();
        // Pending removals are applied before new tiles are placed, so the query in
        // BuildConnectionOwnedByThis does not see connections that were just removed.
        world.ProcessAddAndRemoveLists();

        Vector2 outerTl = this.topLeftTile + new Vector2(-1, -1);
        Vector2 outerBr = this.bottomRightTile + new Vector2(1, 1);

        // Walks the one-tile ring around the footprint, skipping tiles inside it; a 3x3 building
        // gets 16 ring tiles.
        for(float x = outerTl.x; x <= outerBr.x; x++) {
            for(float y = outerTl.y; y <= outerBr.y; y++) {
                Vector2 p = new Vector2(x, y);
                if(this.outerBounds.ContainsPoint(p))
                    continue;
                bool bound = this.BuildConnectionOwnedByThis(p);
                if(!bound) {
                    // Stops at the first ring tile that is blocked by a structure that is not a
                    // connection.
                    return false;
                }
            }
        }

        // remove any connections left underneath this structure
        List<DEObject_Connection> conns = world.GetObjectsInArea<DEObject_Connection>(this.outerBounds);
        for(int i = 0; conns != null && i < conns.Count; i++) {
            conns[i].RemoveFromWorld();
        }
        return true;
    }

    private bool CanBuildRequiredConnections() {
        // Same ring as SurroundWithConnectionsIfNecessary; each ring tile may hold only
        // connections or structures that can co-exist with them.
        Vector2 outerTl = this.topLeftTile + new Vector2(-1, -1);
        Vector2 outerBr = this.bottomRightTile + new Vector2(1, 1);
        for(float x = outerTl.x; x <= outerBr.x; x++) {
            for(float y = outerTl.y; y <= outerBr.y; y++) {
                Vector2 p = new Vector2(x, y);
                if(this.outerBounds.ContainsPoint(p)) {
                    continue;
                }
                List<DEObject_Structure> structures = world.GetObjectsAtPosition<DEObject_Structure>(p);
                for(int i = 0; structures != null && i < structures.Count; i++) {
                    if(structures[i] is DEObject_Connection) {

                    } else if(structures[i].canCoExistWithConnection) {

                    } else {
                        return false;
                    }
                }
            }
        }
        return true;
    }

    private void RemoveRelatedConnections() {
        // Each connection owned by this structure is handed to a neighbouring structure that also
        // surrounds itself with connections, when there is one; otherwise it is removed.
        for(int i = 0; i < world.ObjectCount(); i++) {
            DEObject_Connection c = world.GetObjectByIndex(i) as DEObject_Connection;
            if(c != null && c.ownerId == this.id) {
                bool hasSomethingElseControllingNearbyConnection = false;
                Vector2 outerTl = c.topLeftTile + new Vector2(-1, -1);
                Vector2 outerBr = c.bottomRightTile + new Vector2(1, 1);
                for(float x = outerTl.x; x <= outerBr.x && !hasSomethingElseControllingNearbyConnection; x++) {
                    for(float y = outerTl.y; y <= outerBr.y; y++) {
                        Vector2 p = new Vector2(x, y);
                        if(c.outerBounds.ContainsPoint(p)) {
                            continue;
                        }
                        List<DEObject_Structure> structures = world.GetObjectsAtPosition<DEObject_Structure>(p);
                        for(int j = 0; structures != null && j < structures.Count; j++) {
                            if(structures[j] != this && structures[j].surroundWithConnections) {
                                c.ownerId = structures[j].id;
                                hasSomethingElseControllingNearbyConnection = true;
                                break;
                            }
                        }
                    }
                }
                if(!hasSomethingElseControllingNearbyConnection) {
                    c.RemoveFromWorld();
                    c = null;
                }
            }
        }
    }

    private bool BuildConnectionOwnedByThis(Vector2 pos) {
        List<DEObject_Structure> structures = world.GetObjectsAtPosition<DEObject_Structure>(pos);
        // An existing connection on the tile is claimed rather than duplicated; co-existing
        // structures are passed over and any other structure refuses the tile.
        for(int i = 0; structures != null && i < structures.Count; i++) {
            if(structures[i] is DEObject_Connection) {
                (structures[i] as DEObject_Connection).ownerId = this.id;
                return true;
            } else if(structures[i].canCoExistWithConnection) {
                continue;
            } else {
                DEDebug.LogError("Cannot build here - there's an object that is not a connection");
                return false;
            }
        }
        // A new connection starts at level 1 with full hitpoints, is owned by this structure, and
        // takes the world's next fixed object id.
        DEObject_Connection c = DEObjectFactory.Create<DEObject_Connection>("connection");
        c.level = 1;
        c.SetPosition(pos);
        c.ownerId = this.id;
        c.RestoreHitpoints();
        c.id = world.NextFixedObjectId();
        world.AddObject(c);
        return true;
    }
}
