// Stand-in for the Unity engine (UnityEngine): TouchScreenKeyboard, the on-screen keyboard; the player types into it (Input.TypeText) and Return closes it.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard current;

        public string text;
        public bool done;
        bool _active;

        /// <summary>
        /// This is not read here. In Unity it hides the input field shown above the mobile
        /// keyboard.
        /// </summary>
        public static bool hideInput;

        /// <summary>
        /// Only text is used here; Unity hands the other settings to the device keyboard.
        /// </summary>
        public static TouchScreenKeyboard Open( string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder )
        {
            current = new TouchScreenKeyboard();
            current.text = text ?? string.Empty;
            current._active = true;
            return current;
        }

        public bool active
        {
            get { return _active; }
            set
            {
                _active = value;
                if( !value && current == this )
                {
                    current = null;
                }
            }
        }

        public static bool visible
        {
            get { return current != null; }
        }

        // The keyboard covers the lower half of the screen while it is up.
        public static Rect area
        {
            get { return visible ? new Rect( 0, Screen.height / 2, Screen.width, Screen.height - Screen.height / 2 ) : new Rect( 0, 0, 0, 0 ); }
        }

        internal static void Type( string typed )
        {
            if( current == null )
            {
                return;
            }
            foreach( char c in typed )
            {
                if( c == '\b' )
                {
                    if( current.text.Length > 0 )
                    {
                        current.text = current.text.Substring( 0, current.text.Length - 1 );
                    }
                }
                else
                {
                    current.text += c;
                }
            }
        }

        internal static void Return()
        {
            if( current != null )
            {
                current.done = true;
                current.active = false;
            }
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default
    }
}
