/*
 * Base for hidden one-tile traps that enemy units can walk over. In battle mode a hidden trap
 * scans for non-friendly units within attackRange on a staggered schedule. When one is found it
 * becomes visible, calls OnBecameVisible, and after a short delay sets its own hitpoints to 0 and
 * calls Activate, which subclasses use for the effect. A spent trap stays at 0 hitpoints until a
 * "rearm" message pays costToRearm in Currency0.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

public abstract class DEObject_Trap : DEObject_Structure {

    /// <summary>
    /// A hidden trap rescans after counting this many updates down, so it scans once every 16
    /// updates.
    /// </summary>
    const int cyclesPerUpdate = 15;
    /// <summary>
    /// Delay between becoming visible and going off, counted in 1/60 s steps; the timer must exceed
    /// 0.25, so 16 updates pass.
    /// </summary>
    const float activationSeconds = 0.25f;

    public bool visible = false;
    private float visibleTimer = 0f;
    /// <summary>
    /// A value of -1 means the stagger offset has not been taken from the id yet.
    /// </summary>
    int loadBalance = -1;

    public DEObject_Trap() {
        this.shape = new FShape_Rect(Vector2.one);
    }

    public override bool allowBuildMultiple {
        get { return true; }
    }

    public override bool canCoExistWithConnection {
        get { return true; }
    }

    public override Vector2 gridArea {
        get { return Vector2.one; }
    }

    public override bool isNavigable {
        get { return true; }
    }

    public override bool isTargetable {
        get { return false; }
    }

    public override void Update() {
        base.Update();
        // Upgrading, spent or out-of-battle traps do nothing; after activation hitpoints are 0, so
        // Activate runs once per arming.
        if(upgrading || hitPoints <= 0 || !world.battleMode) {
            return;
        }
        if(!visible) {
            Update_Hidden();
        } else {
            Update_Visible();
        }
    }

    private void Update_Hidden() {
        if(loadBalance < 0) {
            // The first offset is id % 15, so traps with nearby ids scan on different updates.
            loadBalance = id % cyclesPerUpdate;
        }
        if(loadBalance > 0) {
            loadBalance--; 
            return;
        }
        loadBalance = cyclesPerUpdate;
        List<DEObject_Unit> enemiesWithinRange = world.GetObjectsInArea<DEObject_Unit>(new FShape_Circle(position2D, spreadsheet.attackRange), false);
        for(int i = 0; enemiesWithinRange != null && i < enemiesWithinRange.Count; i++) {
            if(enemiesWithinRange[i].friendly == false) {
                this.visible = true;
                this.visibleTimer = 0f;
                this.OnBecameVisible();
                break;
            }
        }
    }

    private void Update_Visible() {
        visibleTimer += 1f / 60f;
        if(visibleTimer > activationSeconds) {
            // Hitpoints are set to 0 before Activate, which marks the trap spent and stops further
            // updates.
            hitPoints = 0f;
            Activate();
            world.battleSummary.SetStructureHitpoints(this);
        }
    }

    /// <summary>
    /// Left empty so that moves and other refills do not rearm a spent trap.
    /// </summary>
    public override void RestoreHitpoints() {
        // traps keep their hitpoints until they are rearmed
    }

    public override void StartRecoveringHitpoints() {
        // a trap cannot do this, it needs to be rearmed
    }

    protected virtual void OnBecameVisible() {
        // intentionally left blank for subclasses
    }

    public virtual void Activate() {
        // intentionally left blank for subclasses
    }

    protected int CalcDamageBonus() {
        return 0;
    }

    protected int CalcDamagePerAttack() {
        return spreadsheet.damagePerAttack + CalcDamageBonus();
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade) {
        if(forUpgrade) {
            int a, b;
            a = spreadsheet.damagePerAttack;
            // Level is raised for a moment to read next-level values from the spreadsheet, then
            // lowered again; each row shows the current value against the next one.
            level++;
            b = spreadsheet.damagePerAttack;
            level--;
            addContentLine(UIText.Get("damage"), UpgradeDeltaDelegate(a, b), false);
            a = this.CalcDamageBonus();
            level++;
            b = this.CalcDamageBonus();
            level--;
            // Bonus and total rows appear only when the next level has a positive bonus.
            if(b > 0) {
                addContentLine(UIText.Get("damage_bonus"), UpgradeDeltaDelegate(a, b), false);
                a = this.CalcDamagePerAttack();
                level++;
                b = this.CalcDamagePerAttack();
                level--;
                addContentLine(UIText.Get("damage_total"), UpgradeDeltaDelegate(a, b), false);
            }
            addContentLine(null, null, true);
            a = (int) spreadsheet.attackRange;
            level++;
            b = (int) spreadsheet.attackRange;
            level--;
            addContentLine(UIText.Get("attack_range"), UpgradeDeltaDelegate(a, b), false);
        } else {
            addContentLine(UIText.Get("damage"), delegate() {
                return spreadsheet.damagePerAttack.ToString();
            }, false);
            if(this.CalcDamageBonus() > 0) {
                addContentLine(UIText.Get("damage_bonus"), delegate() {
                    return "#FFFF00FF+" + this.CalcDamageBonus().ToString();
                }, false);
                addContentLine(UIText.Get("damage_total"), delegate() {
                    return "#55FF55FF+" + this.CalcDamagePerAttack().ToString();
                }, false);
            }
            addContentLine(null, null, true);
            addContentLine(UIText.Get("attack_range"), delegate() {
                return spreadsheet.attackRange.ToString();
            }, false);
        }
    }

    public int CalcCostToRearm() {
        // Only a spent trap (0 hitpoints or below) costs anything to rearm; an armed one costs 0.
        if(hitPoints <= 0) {
            return spreadsheet.costToRearm;
        }
        return 0;
    }

    public override bool ProcessMessage(DEObjectData message) {
        if(message.GetString("id") == "rearm") {
            // An armed trap refuses the rearm message, so the cost is never charged twice.
            if(hitPoints > 0) {
                DEDebug.LogError("Cannot rearm trap as it's not unarmed. Id=" + id);
                return false;
            }
            if(world.DeductCurrency(DECurrencyType.Currency0, this.CalcCostToRearm())) {
                hitPoints = this.CalcMaxHitPoints();
                AudioManager.Play("ui_trap_rearm", this.position2D);
                RenderObjectManager.CreatePrefabEffect("Effects/TrapRearm", this.position2D, 1);
                return true;
            } else {
                DEDebug.LogError("Unable to deduct currency to re-arm trap!");
                return false;
            }
        } else {
            return base.ProcessMessage(message);
        }
    }
}
