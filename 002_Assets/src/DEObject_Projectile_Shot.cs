/*
 * Homes a shot onto its target, moving 0.35 units per update and climbing from its launch height
 * toward 0.25 above the target as the gap closes; within one step it applies damage to the target
 * and removes itself.
 */
using UnityEngine;

public class DEObject_Projectile_Shot : DEObject_Projectile
{
    float initialDistance = -1.0f;
    float initialHeight = -1.0f;

    float aimHeight = 0.25f;

    float step = 0.35f;

	public DEObject_Projectile_Shot()
	{
		shape = new FShape_Rect(Vector2.one * 0.1f);

        hitPoints = 100;
	}

	public override string objectTypeId
	{
		get
		{
			return "projectile_shot";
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

        // Negative values mean not yet measured; the first Update records the starting distance
        // and height, so target must be set before then.
        if (initialDistance < 0.0f)
        {
            initialDistance = (target.position2D - position2D).magnitude;
            initialHeight = position3D.z;
        }

        Vector2 direction = target.position2D - position2D;
        float distance = direction.magnitude;

        if (distance > step)
        {
            direction = DEMath.MakeLength(direction, step);

            // How far are we from the initial position?
            float f = initialHeight + (target.position3D.z + aimHeight - initialHeight) * (1.0f - distance / initialDistance);

            // Point towards target
            SetPosition((Vector3)(position2D + direction) + new Vector3(0, 0, f));

            return;
        }
        else
        {
            target.TakeHit(damageCaused, direction, owner);
            RemoveFromWorld();

            return;
        }
    }

}
