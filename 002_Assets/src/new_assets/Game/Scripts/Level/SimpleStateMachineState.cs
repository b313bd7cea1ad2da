/// <summary>
/// A state of a SimpleStateMachine. Override the steps the state needs.
/// </summary>
public class SimpleStateMachineState<TId>
{
    public virtual void OnStart(TId previousState)
    {
    }

    public virtual void Update()
    {
    }

    public virtual void OnEnd(TId nextState)
    {
    }
}
