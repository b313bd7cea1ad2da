/*
 * Flies a mortar shell in a straight line from initialPosition to targetPosition over 1.5 seconds
 * of fixed 1/60 steps, with height from DE.BounceFunction, then explodes against the defending
 * faction, shakes the camera and removes itself.
 */
using UnityEngine;

public class DEObject_Projectile_Mortar : DEObject_Projectile
{
    const float timeToTarget = 1.5f;

    public Vector2 initialPosition;
    public Vector2 targetPosition;

    float timer;

	public DEObject_Projectile_Mortar()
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
			return "projectile_mortar";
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

        timer += 0.016666668f;
        // f is the fraction of the flight done: after 45 updates, 45/60 = 0.75 seconds, f is 0.5.
        float f = timer / timeToTarget;

        SetPosition((Vector3)position2D + new Vector3(0, 0, DE.BounceFunction(f, 1f, 18f, 1f, 0f, 0f)));

        if (f >= 1)
        {
            DEExplosion.Create(world, position2D, damageCaused, timeToTarget, "Effects/MortarExplode", "game_mortar_explode",
                true,// friendlyFire
                DEHitMask.FactionDefending, // hitMask
                owner,// owner
                true, // relationalDamageReduction
                true);
            
            RenderObjectManager.CameraShakeEffect();

            RemoveFromWorld();
        }
        else
        {
            // With f = 0.5 the shell sits halfway between launch and target on the ground plane.
            Vector2 newPosition = initialPosition + ((targetPosition - initialPosition) * f);
            SetPosition(newPosition);            
        }
    }

}
