/*
 * A timed charge that counts down, explodes once through DEExplosion against ground and air
 * targets of the faction chosen by isFromAttackingFaction, and shakes the camera. It then puts its
 * living owner back to Idle and removes itself shortly after.
 */
using UnityEngine;

public class DEObject_C4Bomb : DEObject
{
	public bool exploded;
	public DEObject_Unit_DemExp owner;
	public int damageCaused = 1;

	public float timer = 2;

	public bool isFromAttackingFaction = true;

	public DEObject_C4Bomb()
	{
		shape = new FShape_Rect(Vector2.one*0.1f);
		hitPoints = 100;
		timer = 2;
		level = 1;
	}

	public override string objectTypeId
	{
		get { return "c4bomb"; }
	}

	public override bool isSavedWithGameState
	{
		get { return false; }
	}

	public override bool isTargetable
	{
		get { return false; }
	}

	public override FShape_Rect outerBounds
	{
		get { return shape as FShape_Rect; }
	}

	public override void AlignToGrid()
	{
	}

	public override void Update()
	{
		base.Update();

		// Each Update takes a fixed 1/60 off, so the starting value of 2 lasts 120 updates before
		// the blast.
		timer -= 1f / 60f;
		if (timer <= 0)
		{
			if (!exploded)
			{
				DEExplosion.Create(world, position2D, damageCaused, 1.5f, "Effects/C4BombExplode", "game_c4_bomb_explode", true, DEHitMask.Ground | DEHitMask.Air | (isFromAttackingFaction ? DEHitMask.FactionAttacking : DEHitMask.FactionDefending), owner, true, true);
				RenderObjectManager.CameraShakeEffect();

				exploded = true;

				// The timer is reused as a short post-blast delay: about 6 more updates pass
				// before the else branch removes the bomb, and exploded stops the blast from
				// repeating.
				timer = 0.1f;

				//start waiting again
				if (owner != null && owner.stateMachine.currentStateId != StateId.Dead)
					owner.stateMachine.SetState(StateId.Idle);
			}
			else
			{
				RemoveFromWorld();
			}
		}
	}
}
