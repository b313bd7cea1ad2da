// Stand-in for the Unity engine (UnityEngine): AnimationClip, an animation asset (its curves are not played: nothing is drawn).
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public WrapMode wrapMode = WrapMode.Default;
    }
}
