/*
 * Ranged pursuit that re-runs the sniper's own target choice every 60 updates while still
 * pursuing. When the choice differs, it switches to that target and re-enters Pursue.
 */
using UnityEngine;

public class UnitState_Pursue_Distance_Sniper : UnitState_Pursue_Distance
{	
	float cyclesToTryTarget;
	
	public UnitState_Pursue_Distance_Sniper(DEObject_Unit owner)
		: base(owner)
	{
	}

	public override void OnStart(StateId previousState)
	{
		base.OnStart(previousState);
		cyclesToTryTarget = 60;
	}
	
	public override void Update()
	{
		base.Update();

		cyclesToTryTarget--;
		if (cyclesToTryTarget <= 0 && owner.stateMachine.currentStateId == StateId.Pursue)
		{
			cyclesToTryTarget = 60;
			
			var target = (owner as DEObject_Unit_Sniper).FindTarget_Sniper();
			if (target != owner.targetObject)
			{
				owner.targetObject = target;
				SetState(StateId.Pursue);
				return;
			}
		}
	}
}
