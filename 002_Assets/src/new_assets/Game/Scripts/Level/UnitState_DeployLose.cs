/// <summary>
/// The battle has ended and the unit's side lost: it stops fighting and stands still.
/// </summary>
public class UnitState_DeployLose : UnitState
{
    public UnitState_DeployLose(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        owner.animPlayer.SetAnim("idle");
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
        }
    }
}
