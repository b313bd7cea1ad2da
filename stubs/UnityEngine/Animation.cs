// Stand-in for the Unity engine (UnityEngine): Animation, the legacy component holding named animation states, and AnimationState.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public bool playAutomatically = true;

        public AnimationState this[ string name ]
        {
            get
            {
                AnimationState state;
                states.TryGetValue( name, out state );
                return state;
            }
        }

        public void AddClip( AnimationClip clip, string newName )
        {
            AnimationState state = new AnimationState();
            state.wrapMode = clip.wrapMode;
            states[ newName ] = state;
        }

        // Plays the named state from its start, stopping the others of its layer.
        public bool Play( string animation )
        {
            AnimationState state = this[ animation ];
            if( state == null )
            {
                return false;
            }
            foreach( AnimationState other in states.Values )
            {
                if( other.layer == state.layer )
                {
                    other.enabled = false;
                }
            }
            state.enabled = true;
            state.time = 0f;
            return true;
        }
    }

    public class AnimationState
    {
        public int layer;
        public WrapMode wrapMode;
        public bool enabled;
        public float time;
    }
}
