// Stand-in for the Unity engine (UnityEngine): AndroidJavaClass, a Java class of an Android player; this desktop player has no Java VM.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass( string className ) : base( className )
        {
        }

        public T GetStatic<T>( string fieldName )
        {
            throw new System.NotSupportedException( "No Java VM outside Android: cannot read " + fieldName );
        }
    }
}
