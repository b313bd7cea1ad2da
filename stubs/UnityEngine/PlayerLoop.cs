// Stand-in for the Unity engine (UnityEngine): PlayerLoop, the engine's frame loop that runs the MonoBehaviour messages (for the player and the tests).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        // Unity calls Awake as soon as a behaviour is added to a scene object.
        internal static void Add( MonoBehaviour mb )
        {
            behaviours.Add( mb );
            Send( mb, "Awake" );
        }

        internal static void Remove( MonoBehaviour mb )
        {
            behaviours.Remove( mb );
        }

        // One frame: Start (first frame of a behaviour), Update, LateUpdate, then the objects destroyed during the frame go.
        internal static void Frame( float dt )
        {
            Time.Advance( dt );
            foreach( MonoBehaviour mb in Running() )
            {
                if( !mb.started )
                {
                    mb.started = true;
                    Send( mb, "Start" );
                }
            }
            foreach( MonoBehaviour mb in Running() )
            {
                if( mb.started )
                {
                    Send( mb, "Update" );
                }
            }
            foreach( MonoBehaviour mb in Running() )
            {
                if( mb.started )
                {
                    Send( mb, "LateUpdate" );
                }
            }
            Object.ProcessPendingDestroys();
        }

        internal static void GUI()
        {
            UnityEngine.GUI.BeginFrame();
            foreach( MonoBehaviour mb in Running() )
            {
                Send( mb, "OnGUI" );
            }
        }

        internal static void Quit()
        {
            foreach( MonoBehaviour mb in behaviours.ToArray() )
            {
                Send( mb, "OnApplicationQuit" );
            }
        }

        internal static void Pause( bool pause )
        {
            foreach( MonoBehaviour mb in behaviours.ToArray() )
            {
                Send( mb, "OnApplicationPause", pause );
            }
        }

        internal static void Reset()
        {
            behaviours.Clear();
            Object.ForgetPendingDestroys();
        }

        static List<MonoBehaviour> Running()
        {
            List<MonoBehaviour> running = new List<MonoBehaviour>();
            foreach( MonoBehaviour mb in behaviours )
            {
                if( mb.enabled && mb.gameObject.activeInHierarchy )
                {
                    running.Add( mb );
                }
            }
            return running;
        }

        // Calls the message method of that name if the behaviour's class (or a base class) has one, public or not.
        // As in Unity, an exception is logged and the loop goes on.
        static void Send( MonoBehaviour mb, string message, params object[] args )
        {
            if( mb.destroyed )
            {
                return;
            }
            MethodInfo method = FindMessage( mb.GetType(), message );
            if( method == null )
            {
                return;
            }
            try
            {
                method.Invoke( mb, method.GetParameters().Length == 0 ? null : args );
            }
            catch( TargetInvocationException e )
            {
                Debug.LogError( e.InnerException.ToString() );
            }
        }

        static MethodInfo FindMessage( Type type, string message )
        {
            string key = type.FullName + "." + message;
            MethodInfo method;
            if( !messages.TryGetValue( key, out method ) )
            {
                for( Type t = type; method == null && t != typeof( MonoBehaviour ); t = t.BaseType )
                {
                    method = t.GetMethod( message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly );
                }
                messages[ key ] = method;
            }
            return method;
        }
    }
}
