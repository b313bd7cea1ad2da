/*
 * Moves a grenade in a straight line from initialPosition to targetPosition over three seconds of
 * fixed 1/60 steps, raising it along DE.BounceFunction plus a share of its starting height, then
 * creates an explosion there and removes itself.
 */
using UnityEngine;

public class DEObject_Projectile_Grenade : DEObject_Projectile
{
    const float timeToTarget = 3f;

    public Vector3 initialPosition;
    public Vector3 targetPosition;

    float timer;

	public DEObject_Projectile_Grenade()
	{
		shape = new FShape_Rect(Vector2.one * 0.1f);

        hitPoints = 100;
		level = 1;
        timer = 0;
	}

	public override string objectTypeId
	{
		get
		{
			return "projectile_grenade";
		}
	}

    public override bool isSavedWithGameState
    {
        get
        {
            return false;
        }
    }

    public override FShape_Rect outerBounds
    {
        get
        {
            return shape as FShape_Rect;
        }
    }

    public override void AlignToGrid()
    {
        // Do nothing
    }

    public override void Update()
    {
        base.Update();
        
        // Each Update adds 1/60 regardless of real frame time, so f reaches 1 after 180 updates.
        timer += 0.016666668f;
        float f = timer / timeToTarget;
        float height = initialPosition.z;
        
        // Starting height fades out by f = 0.7: with z = 1, f = 0.2 adds 0.5 and f = 0.8 adds 0.
        SetPosition((Vector3)position2D + new Vector3(0, 0, DE.BounceFunction(f, 0.7f, 5, 0.85f, 0.5f, 0.3f) + height * DE.Clamp01(0.7f - f)));

        if (f >= 1)
        {
            // Grenades from the attacking faction hit ground and attacking-faction targets; others
            // hit only the defending faction.
            DEExplosion.Create(world, position3D, damageCaused, 1.5f, "Effects/GrenadeExplode", "game_grenade_explode",
                true,// friendlyFire
                isFromAttackingFaction ? DEHitMask.Ground | DEHitMask.FactionAttacking : DEHitMask.FactionDefending, // hitMask
                owner,// owner
                true,// relationalDamageReduction
                false);
            
            RemoveFromWorld();
        }
        else
        {
            Vector2 newPosition = (Vector2)(initialPosition + ((targetPosition - initialPosition) * f));
            SetPosition(newPosition);
        }
    }

}
