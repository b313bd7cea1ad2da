/// <summary>
/// The battle has ended and the unit's side won: it celebrates where it stands.
/// </summary>
public class UnitState_DeployWin : UnitState
{
    public UnitState_DeployWin(DEObject_Unit owner) : base(owner)
    {
    }

    public override void OnStart(StateId previousState)
    {
        if (owner.animPlayer.HasAnim(UnitState_Idle.specialIdle))
        {
            owner.animPlayer.SetAnim(UnitState_Idle.specialIdle);
        }
        else
        {
            owner.animPlayer.SetAnim("idle");
        }
    }

    public override void Update()
    {
        if (owner.hitPoints <= 0)
        {
            SetState(StateId.Dead);
        }
    }
}
