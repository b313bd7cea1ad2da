using System.Collections.Generic;

/// <summary>
/// Holds states by id and runs the current one.
/// </summary>
public class SimpleStateMachine<TId, TState> where TState : SimpleStateMachineState<TId>
{
    public struct Entry
    {
        public TId id;
        public TState obj;
    }

    List<Entry> entries = new List<Entry>();
    TId _currentStateId;
    TState currentState;

    public TId currentStateId
    {
        get
        {
            return _currentStateId;
        }
    }

    /// <summary>
    /// Registers the state object for an id, replacing the one registered before.
    /// </summary>
    public void Add(TId id, TState state)
    {
        Entry entry = new Entry();
        entry.id = id;
        entry.obj = state;
        for (int i = 0; i < entries.Count; i++)
        {
            if (EqualityComparer<TId>.Default.Equals(entries[i].id, id))
            {
                entries[i] = entry;
                return;
            }
        }
        entries.Add(entry);
    }

    /// <summary>
    /// The entry registered for the id; its obj is null when there is none.
    /// </summary>
    public Entry Find(TId id)
    {
        for (int i = 0; i < entries.Count; i++)
        {
            if (EqualityComparer<TId>.Default.Equals(entries[i].id, id))
            {
                return entries[i];
            }
        }
        return new Entry();
    }

    public TState GetStateObject(TId id)
    {
        return Find(id).obj;
    }

    /// <summary>
    /// Ends the current state and starts the one with the id, again if it is the current one.
    /// </summary>
    public bool SetState(TId id)
    {
        TState next = GetStateObject(id);
        if (next == null)
        {
            return false;
        }

        TId previousStateId = _currentStateId;
        if (currentState != null)
        {
            currentState.OnEnd(id);
        }
        _currentStateId = id;
        currentState = next;
        next.OnStart(previousStateId);
        return true;
    }

    public void Update()
    {
        if (currentState != null)
        {
            currentState.Update();
        }
    }
}
