// Stand-in for the Unity engine (UnityEngine): AudioHighPassFilter, the filter component of an AudioSource (nothing is heard).
namespace UnityEngine
{
    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
