/// <summary>
/// The states a unit's state machine can be in.
/// </summary>
public enum StateId
{
    Idle,
    Idle_WithDelay,
    IdleMove,
    IdleSheltered,
    Pursue,
    Attack,
    EffectiveAttack,
    TakeCover,
    Dead,
    Knockback,
    Build,
    Retreat,
    DeployWin,
    DeployLose
}
