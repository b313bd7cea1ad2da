/*
 * Drives a mortar that, once at least attackIntervalFrames updates have passed since its last
 * shot, launches a mortar projectile at the closest enemy unit lying between the spreadsheet's
 * minimum and maximum range. Targets are dropped when they leave that band or reach zero hit
 * points, new ones are searched for only every tenth eligible frame, and shotThisFrame marks the
 * update in which DoFire ran.
 */
using UnityEngine;

public class DEObject_Mortar : DEObject_RangeDefenseStructure
{
	const int attackIntervalFrames = 180;

    public DEObject target;

	private int fireTimer = 0;

    private int findTargetLoadBalancer;

    public bool shotThisFrame = false;

	public DEObject_Mortar()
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
	
	public override string objectTypeId
	{
		get
		{
			return "mortar";
		}
	}
	
	public static string spreadsheetName
	{
        get
        {
            return "Spreadsheets/Structures/Mortar";
        }
	}

    void DoFire()
    {
        DEObject_Projectile_Mortar deops = new DEObject_Projectile_Mortar();

        deops.owner = this;
        deops.initialPosition = position2D;
        deops.targetPosition = target.position2D;
        deops.SetPosition(position2D);
        // Each shell carries three times the damage per second, e.g. 20 damage per second gives
        // 60.
        deops.damageCaused = CalcDamagePerSecond() * 3;

        deops.SetPosition(position3D + new Vector3(0, 0, 0.8f));

        world.AddObject(deops);

        AudioManager.Play("game_mortar_fire", this);
        RenderObjectManager.CreatePrefabEffect("Effects/MortarLaunch", position2D, 0.5f);

        shotThisFrame = true;
    }

    public override void Update()
    {
        base.Update();

        shotThisFrame = false;

        if (upgrading || hitPoints <= 0.0f)
        {
            target = null;

            return;
        }

        fireTimer++;
        // fireTimer is reset only after a shot, so once it reaches 180 the mortar fires on the
        // first frame it holds a target.
        if ( fireTimer < attackIntervalFrames)
            return;
                
        // Get attack down appropriate range values once
        float attackRange       = spreadsheet.attackRange;
        float attackRangeMin    = spreadsheet.attackRangeMin;

        float sqrDistance = (target == null ? 0f : (target.position2D - position2D).sqrMagnitude);

        // Example with range 10 and minimum 3: a target at distance 2 has sqrDistance 4, below 9,
        // and is dropped.
        if (target != null && (sqrDistance > attackRange * attackRange || sqrDistance < attackRangeMin * attackRangeMin || target.hitPoints == 0 ))
            target = null;

        if (target == null)
        {
            // buff performance be reducing frequency of enemy finder, acquire on one in 10 frames
            if (++findTargetLoadBalancer >= 10)
            {
                target = world.FindClosestNonConnectionObjectMatchingCriteria<DEObject_Unit>(position2D,
                    delegate(DEObject o)
                    {
                        DEObject_Unit u = o as DEObject_Unit;
                        if (u != null && !u.friendly && u.hitPoints > 0f)
                        {
                            float sqrDistance2 = (o.position2D - position2D).sqrMagnitude;
                            // Both bounds are strict, so units exactly at the minimum or maximum
                            // range are skipped.
                            if (attackRangeMin * attackRangeMin < sqrDistance2 && sqrDistance2 < attackRange * attackRange)
                                return true;
                        }
                        return false;
                    }
                );
                findTargetLoadBalancer = 0;
            }
        }

        if (target != null)
        {
            DoFire();
            fireTimer = 0;
        }
    }
}
