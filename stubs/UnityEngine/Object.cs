// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object (name, Instantiate, Destroy, the null test of a destroyed object).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        string _name = string.Empty;
        internal bool destroyed;

        static List<Object> pendingDestroys = new List<Object>();

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        // Unity makes the copy of an asset or of a scene object; each kind says how it copies itself.
        public static Object Instantiate( Object original )
        {
            Object copy = original.Clone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        internal virtual Object Clone()
        {
            return (Object)MemberwiseClone();
        }

        // The object goes at the end of the frame (PlayerLoop.Frame); until then it is still usable.
        public static void Destroy( Object obj )
        {
            if( (object)obj != null && !pendingDestroys.Contains( obj ) )
            {
                pendingDestroys.Add( obj );
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        internal static void ProcessPendingDestroys()
        {
            while( pendingDestroys.Count > 0 )
            {
                Object[] objs = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach( Object obj in objs )
                {
                    if( !obj.destroyed )
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        internal static void ForgetPendingDestroys()
        {
            pendingDestroys.Clear();
        }

        static bool IsNull( Object o )
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==( Object a, Object b )
        {
            if( IsNull( a ) || IsNull( b ) )
            {
                return IsNull( a ) && IsNull( b );
            }
            return ReferenceEquals( a, b );
        }

        public static bool operator !=( Object a, Object b )
        {
            return !( a == b );
        }

        public static implicit operator bool( Object o )
        {
            return !IsNull( o );
        }

        public override bool Equals( object other )
        {
            Object o = other as Object;
            return o == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }
    }
}
