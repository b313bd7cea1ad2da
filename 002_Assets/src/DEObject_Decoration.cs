/*
 * An abstract structure subtype that adds no behaviour of its own.
 */
using UnityEngine;

public abstract class DEObject_Decoration : DEObject_Structure
{
	protected DEObject_Decoration()
	{
	}
}
