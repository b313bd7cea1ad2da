// Stand-in for the Unity engine (UnityEngine): Input, the mouse, touches, keys and typed text of the frame, set by the player.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static Vector3 _mousePosition;
        static bool[] buttons = new bool[ 4 ];
        static bool[] buttonsDown = new bool[ 4 ];
        static bool[] buttonsUp = new bool[ 4 ];
        static List<KeyCode> keysDown = new List<KeyCode>();
        static string typed = string.Empty;
        static float scroll;
        static Touch[] _touches = new Touch[ 0 ];

        // Screen coordinates, origin bottom-left.
        public static Vector3 mousePosition
        {
            get { return _mousePosition; }
        }

        public static bool GetMouseButton( int button )
        {
            return buttons[ button ];
        }

        public static bool GetMouseButtonDown( int button )
        {
            return buttonsDown[ button ];
        }

        public static bool GetMouseButtonUp( int button )
        {
            return buttonsUp[ button ];
        }

        public static bool GetKeyDown( KeyCode key )
        {
            return keysDown.Contains( key );
        }

        // The characters typed this frame ('\b' for backspace).
        public static string inputString
        {
            get { return typed; }
        }

        public static float GetAxis( string axisName )
        {
            if( axisName != "Mouse ScrollWheel" )
            {
                throw new ArgumentException( "Input Axis " + axisName + " is not setup." );
            }
            return scroll;
        }

        public static int touchCount
        {
            get { return _touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])_touches.Clone(); }
        }

        // Called by the player at the start of each frame: what happened last frame is over.
        internal static void BeginFrame()
        {
            Array.Clear( buttonsDown, 0, buttonsDown.Length );
            Array.Clear( buttonsUp, 0, buttonsUp.Length );
            keysDown.Clear();
            typed = string.Empty;
            scroll = 0f;
        }

        internal static void SetMousePosition( Vector2 position )
        {
            _mousePosition = new Vector3( position.x, position.y, 0f );
        }

        internal static void SetMouseButton( int button, bool pressed )
        {
            if( pressed != buttons[ button ] )
            {
                buttonsDown[ button ] = pressed;
                buttonsUp[ button ] = !pressed;
            }
            buttons[ button ] = pressed;
        }

        internal static void SetTouch( params Touch[] touches )
        {
            _touches = touches;
        }

        internal static void TypeText( string text )
        {
            typed += text;
            TouchScreenKeyboard.Type( text );
        }

        internal static void PressKey( KeyCode key )
        {
            keysDown.Add( key );
            if( key == KeyCode.Backspace )
            {
                TypeText( "\b" );
            }
            else if( key == KeyCode.Return )
            {
                // Unity adds '\n' to inputString for Return. This stub adds nothing to the typed
                // text for Return and only passes it to the on-screen keyboard.
                TouchScreenKeyboard.Return();
            }
        }

        internal static void Scroll( float delta )
        {
            scroll += delta;
        }
    }
}
