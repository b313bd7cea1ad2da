// Stand-in for the Unity engine (UnityEngine): Component, a part attached to a GameObject.
namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject
        {
            get { return gameObjectField; }
            internal set { gameObjectField = value; }
        }

        public Transform transform
        {
            get { return gameObjectField.transform; }
        }

        // A component carries the name of its GameObject.
        public override string name
        {
            get { return gameObjectField.name; }
            set { gameObjectField.name = value; }
        }

        // Unity 4 shortcut to the renderer of the same GameObject.
        public Renderer renderer
        {
            get { return gameObjectField.GetComponent<Renderer>(); }
        }

        internal override void DestroyNow()
        {
            gameObjectField.components.Remove( this );
            base.DestroyNow();
        }
    }
}
