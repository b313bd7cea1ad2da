using UnityEngine;

namespace Priralin
{
	// The scene object under the UI camera that holds the GameObjects of the top-level draw calls.
	public class UISystemRoot : MonoBehaviour
	{
		public static GameObject root;

		void Awake()
		{
			root = gameObject;
		}
	}
}
