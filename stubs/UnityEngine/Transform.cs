// Stand-in for the Unity engine (UnityEngine): Transform, the place of a GameObject in the hierarchy (parent, children, local position/rotation/scale composed through the parents).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        Transform _parent;
        internal List<Transform> children = new List<Transform>();

        /// <summary>
        /// These are fields here but properties in Unity. So transform.localPosition.x = 1 compiles
        /// here and moves the object, where Unity's compiler rejects it.
        /// </summary>
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        // As in Unity, a new parent keeps the object where it is in the world.
        public Transform parent
        {
            get { return _parent; }
            set
            {
                Vector3 worldPosition = TransformPoint( Vector3.zero );
                Quaternion worldRotation = rotation;
                Vector3 worldScale = lossyScale;
                SetParentKeepLocal( value );
                localPosition = _parent == null ? worldPosition : _parent.InverseTransformPoint( worldPosition );
                rotation = worldRotation;
                Vector3 parentScale = _parent == null ? Vector3.one : _parent.lossyScale;
                localScale = new Vector3( worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z );
            }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse( _parent.rotation ) * value; }
        }

        Vector3 lossyScale
        {
            get
            {
                Vector3 s = _parent == null ? Vector3.one : _parent.lossyScale;
                return new Vector3( s.x * localScale.x, s.y * localScale.y, s.z * localScale.z );
            }
        }

        // Turns the object by angle degrees about axis, in its own space.
        public void Rotate( Vector3 axis, float angle )
        {
            localRotation = localRotation * Quaternion.AngleAxis( angle, axis );
        }

        Vector3 TransformPoint( Vector3 p )
        {
            Vector3 q = localRotation * new Vector3( p.x * localScale.x, p.y * localScale.y, p.z * localScale.z ) + localPosition;
            return _parent == null ? q : _parent.TransformPoint( q );
        }

        Vector3 InverseTransformPoint( Vector3 p )
        {
            if( _parent != null )
            {
                p = _parent.InverseTransformPoint( p );
            }
            p = Quaternion.Inverse( localRotation ) * ( p - localPosition );
            return new Vector3( p.x / localScale.x, p.y / localScale.y, p.z / localScale.z );
        }

        internal void SetParentKeepLocal( Transform newParent )
        {
            if( (object)_parent != null )
            {
                _parent.children.Remove( this );
            }
            _parent = newParent;
            if( (object)_parent != null )
            {
                _parent.children.Add( this );
            }
        }
    }
}
