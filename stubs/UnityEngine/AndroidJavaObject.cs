// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject, a Java object of an Android player; this desktop player has no Java VM.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject( string className, params object[] args )
        {
            throw new NotSupportedException( "No Java VM outside Android: cannot create " + className );
        }

        public void Call( string methodName, params object[] args )
        {
            throw new NotSupportedException( "No Java VM outside Android: cannot call " + methodName );
        }
    }
}
