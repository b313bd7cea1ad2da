// Stand-in for the Unity engine (UnityEngine): AudioSource, a component that plays a clip; it plays for the clip's length in game time (nothing is heard).
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;

        bool playing;
        float startTime;

        public void Play()
        {
            playing = clip != null;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }

        public bool isPlaying
        {
            get { return playing && ( loop || Time.time - startTime < clip.length ); }
        }

        // The playback position in seconds.
        public float time
        {
            get { return isPlaying ? ( Time.time - startTime ) % clip.length : 0f; }
            set { startTime = Time.time - value; }
        }
    }
}
