/*
 * Gives shooting towers their update loop: it finds the closest living enemy unit, keeps it while
 * within attack range, and fires a homing shot carrying the full damage per second after every
 * cyclesPerShot + 1 in-range frames. Disabled, upgrading or destroyed towers drop their target.
 */
using UnityEngine;

public abstract class DEObject_ShootingDefensiveStructure : DEObject_RangeDefenseStructure
{
    public DEObject target;
    private int fireTimer = 0;
    private int findTargetLoadBalancer;
    public bool shotThisCycle = false;

    /// <summary>
    /// Read from the spreadsheet on the first Update only, so later level changes do not alter it.
    /// </summary>
    private float attackRange = -1;
    public bool forceDisabled = false;

    protected DEObject_ShootingDefensiveStructure()
    {
    }

    protected virtual string shootAudioId
    {
        get
        {
            return "game_guard_tower_shoot";
        }
    }

    public virtual void DoFire()
    {
        DEObject_Projectile_Shot deops = new DEObject_Projectile_Shot();
        deops.owner = this;
        deops.target = target;
        deops.damageCaused = this.CalcDamagePerSecond();

        deops.SetPosition(position3D + new Vector3(0, 0, 0.8f));

        world.AddObject(deops);

        AudioManager.Play(shootAudioId, this);
    }

    /// <summary>
    /// Static, so one criteria delegate is shared by all towers.
    /// </summary>
    private static DEGameState.FindClosestObjectCriteria<DEObject_Unit> isLivingEnemyUnit = delegate(DEObject o)
    {
        DEObject_Unit u = o as DEObject_Unit;
        return u != null && !u.friendly && u.hitPoints > 0;
    };

    public override void Update()
    {
        shotThisCycle = false;

        if (attackRange < 0.0f)
            attackRange = spreadsheet.attackRange;

        base.Update();

        if (upgrading || hitPoints <= 0 || forceDisabled)
        {
            target = null;
            return;
        }

        if (target != null && ((target.position2D - position2D).sqrMagnitude > attackRange * attackRange || target.hitPoints == 0))
            target = null;

        if (target == null)
        {
            // buff performance be reducing frequency of enemy finder, acquire on one in 8 frames
            if (++findTargetLoadBalancer >= 8)
            {
                // The search has no range limit; a closest unit beyond range is cleared below and
                // searched for again eight frames later.
                target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D, isLivingEnemyUnit);
                findTargetLoadBalancer = 0;
            }
        }

        if (target != null && (target.position2D - position2D).sqrMagnitude <= attackRange * attackRange)
        {
            fireTimer++;
            // Example: cyclesPerShot 5 fires on the sixth in-range frame, then the count restarts.
            if (fireTimer > spreadsheet.cyclesPerShot)
            {
                fireTimer = 0;
                this.DoFire();
                shotThisCycle = true;
            }
        }
        else
        {
            target = null;
            fireTimer = 0;
        }
    }
}
