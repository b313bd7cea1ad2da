// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of script components run by PlayerLoop.
namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Unity skips the layout pass of OnGUI when false; PlayerLoop runs one pass only.
        public bool useGUILayout { get; set; } = true;

        internal override void DestroyNow()
        {
            PlayerLoop.Remove( this );
            base.DestroyNow();
        }
    }
}
