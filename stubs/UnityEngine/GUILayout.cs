// Stand-in for the Unity engine (UnityEngine): GUILayout, GUI controls placed one after another in vertical and horizontal groups, and GUILayoutOption.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUILayout
    {
        const float Spacing = 4f;
        const float LineHeight = 20f;
        const float CharWidth = 8f;

        class Group
        {
            public Rect area;
            public bool horizontal;
            public float x;
            public float y;
            public float height; // of the tallest control of a horizontal group
        }

        static Stack<Group> groups = new Stack<Group>();

        public static GUILayoutOption Width( float width )
        {
            return new GUILayoutOption( width, -1f );
        }

        public static GUILayoutOption Height( float height )
        {
            return new GUILayoutOption( -1f, height );
        }

        public static void Label( string text, params GUILayoutOption[] options )
        {
            GUI.Record( "GUILayout.Label", text, Next( text, options ) );
        }

        public static bool Button( string text, params GUILayoutOption[] options )
        {
            Rect r = Next( text, options );
            GUI.Record( "GUILayout.Button", text, r );
            return GUI.Clicked( r );
        }

        public static string TextField( string text, params GUILayoutOption[] options )
        {
            return GUI.TextField( "GUILayout.TextField", Next( text, options ), text );
        }

        public static void BeginHorizontal( params GUILayoutOption[] options )
        {
            Group g = groups.Peek();
            Group h = new Group();
            h.area = new Rect( g.area.x + g.x, g.area.y + g.y, g.area.width - g.x, 0 );
            h.horizontal = true;
            groups.Push( h );
        }

        public static void EndHorizontal()
        {
            Group h = groups.Pop();
            Advance( groups.Peek(), h.x, h.height );
        }

        // The controls of the view are placed shifted by the scroll position; the mouse wheel over the view scrolls it.
        public static Vector2 BeginScrollView( Vector2 scrollPosition, params GUILayoutOption[] options )
        {
            Rect r = Next( string.Empty, options );
            if( GUI.MouseIn( r ) )
            {
                scrollPosition.y = Mathf.Max( 0f, scrollPosition.y - Input.GetAxis( "Mouse ScrollWheel" ) * 200f );
            }
            Group v = new Group();
            v.area = new Rect( r.x - scrollPosition.x, r.y - scrollPosition.y, r.width, r.height );
            groups.Push( v );
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            groups.Pop();
        }

        internal static void BeginFrame()
        {
            groups.Clear();
            Group root = new Group();
            root.area = new Rect( 0, 0, Screen.width, Screen.height );
            groups.Push( root );
        }

        // The rect of the next control: a fixed size if given, else the group's width (vertical group) or the text's width
        // (horizontal group), and one line height a line of text.
        static Rect Next( string text, GUILayoutOption[] options )
        {
            Group g = groups.Peek();
            string[] lines = text.Split( '\n' );
            int longest = 0;
            foreach( string line in lines )
            {
                longest = System.Math.Max( longest, line.Length );
            }
            float width = g.horizontal ? longest * CharWidth + 2 * CharWidth : g.area.width - g.x;
            float height = lines.Length * LineHeight;
            foreach( GUILayoutOption o in options )
            {
                if( o.width >= 0f )
                {
                    width = o.width;
                }
                if( o.height >= 0f )
                {
                    height = o.height;
                }
            }
            Rect r = new Rect( g.area.x + g.x, g.area.y + g.y, width, height );
            Advance( g, width, height );
            return r;
        }

        static void Advance( Group g, float width, float height )
        {
            if( g.horizontal )
            {
                g.x += width + Spacing;
                g.height = Mathf.Max( g.height, height );
            }
            else
            {
                g.y += height + Spacing;
            }
        }
    }

    public class GUILayoutOption
    {
        internal float width;
        internal float height;

        internal GUILayoutOption( float width, float height )
        {
            this.width = width;
            this.height = height;
        }
    }
}
