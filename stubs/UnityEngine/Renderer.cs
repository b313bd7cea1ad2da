// Stand-in for the Unity engine (UnityEngine): Renderer, the component that would draw with a material.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material sharedMaterial;
    }
}
