// Stand-in for the Unity engine (UnityEngine): AudioClip, a sound asset known by its length (nothing is heard).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal float lengthField;

        internal AudioClip( float length )
        {
            lengthField = length;
        }

        public float length
        {
            get { return lengthField; }
        }
    }
}
