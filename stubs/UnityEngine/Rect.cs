// Stand-in for the Unity engine (UnityEngine): Rect, an axis-aligned rectangle given by its corner x, y and its width and height.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect( float x, float y, float width, float height )
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect( Rect source )
        {
            x = source.x;
            y = source.y;
            width = source.width;
            height = source.height;
        }

        // Setting an edge moves that edge only, as in Unity.
        public float xMax
        {
            get { return x + width; }
            set { width = value - x; }
        }

        public float yMax
        {
            get { return y + height; }
            set { height = value - y; }
        }

        // Inside when x <= p.x < xMax and y <= p.y < yMax, as in Unity.
        public bool Contains( Vector2 point )
        {
            return point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format( "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height );
        }
    }
}
