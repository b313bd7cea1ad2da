/*
 * Holds a lifetime in seconds, which UIHandler_AutoRemove reads from a spawned prefab instance.
 */
using UnityEngine;

public class AutoRemovePrefab : MonoBehaviour
{
	public float time = 1f;
}
