// Stand-in for the Unity engine (UnityEngine): GameObject, a node of the scene holding components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool isAsset; // a prefab loaded by Resources: not in the scene, its behaviours never run
        bool _activeSelf = true;
        Transform _transform;

        public int layer;
        public bool isStatic; // marks the object for static batching by the renderer

        public GameObject() : this( "New Game Object" )
        {
        }

        public GameObject( string name )
        {
            this.name = name;
            _transform = AddComponent<Transform>();
        }

        internal GameObject( string name, bool isAsset ) : this( name )
        {
            this.isAsset = isAsset;
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeSelf
        {
            get { return _activeSelf; }
        }

        public bool activeInHierarchy
        {
            get { return _activeSelf && ( _transform.parent == null || _transform.parent.gameObject.activeInHierarchy ); }
        }

        public void SetActive( bool value )
        {
            _activeSelf = value;
        }

        // Unity 4 shortcuts to the component of that kind.
        public Animation animation
        {
            get { return GetComponent<Animation>(); }
        }

        public Renderer renderer
        {
            get { return GetComponent<Renderer>(); }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent( typeof( T ) );
        }

        public Component AddComponent( Type componentType )
        {
            return AddComponent( componentType, null );
        }

        // Unity calls Awake as soon as the component is added, with the fields of the copied component already in.
        Component AddComponent( Type componentType, Component copyOf )
        {
            Component c = (Component)Activator.CreateInstance( componentType, true );
            c.gameObject = this;
            components.Add( c );
            if( copyOf != null )
            {
                foreach( FieldInfo f in componentType.GetFields( BindingFlags.Public | BindingFlags.Instance ) )
                {
                    f.SetValue( c, f.GetValue( copyOf ) );
                }
            }
            MonoBehaviour mb = c as MonoBehaviour;
            if( mb != null && !isAsset )
            {
                PlayerLoop.Add( mb );
            }
            return c;
        }

        public T GetComponent<T>()
        {
            foreach( Component c in components )
            {
                if( c is T )
                {
                    return (T)(object)c;
                }
            }
            return default( T );
        }

        public T GetComponentInChildren<T>()
        {
            if( activeInHierarchy )
            {
                T found = GetComponent<T>();
                if( found != null )
                {
                    return found;
                }
            }
            foreach( Transform child in _transform.children )
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if( found != null )
                {
                    return found;
                }
            }
            return default( T );
        }

        // A copy of the object, its components (with their public fields) and its children, placed in the scene.
        internal override Object Clone()
        {
            GameObject copy = new GameObject( name );
            copy._activeSelf = _activeSelf;
            copy.layer = layer;
            copy.isStatic = isStatic;
            copy._transform.localPosition = _transform.localPosition;
            copy._transform.localRotation = _transform.localRotation;
            copy._transform.localScale = _transform.localScale;
            foreach( Component c in components )
            {
                if( c is Transform )
                {
                    continue;
                }
                copy.AddComponent( c.GetType(), c );
            }
            foreach( Transform child in _transform.children )
            {
                GameObject childCopy = (GameObject)child.gameObject.Clone();
                childCopy.name = child.gameObject.name;
                childCopy._transform.SetParentKeepLocal( copy._transform );
            }
            return copy;
        }

        internal override void DestroyNow()
        {
            foreach( Transform child in _transform.children.ToArray() )
            {
                child.gameObject.DestroyNow();
            }
            _transform.SetParentKeepLocal( null );
            foreach( Component c in components.ToArray() )
            {
                c.DestroyNow();
            }
            base.DestroyNow();
        }
    }
}
