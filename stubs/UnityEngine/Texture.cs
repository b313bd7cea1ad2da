// Stand-in for the Unity engine (UnityEngine): Texture, the base of image assets (size only: nothing is drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        internal int widthField;
        internal int heightField;

        public int width
        {
            get { return widthField; }
        }

        public int height
        {
            get { return heightField; }
        }
    }
}
