/*
 * A circular FShape: ClosestPoint keeps a point on the disc, and the edge lies one radius away in
 * every direction.
 */
using UnityEngine;

// A circle of the given radius, about its centre.
public class FShape_Circle : FShape {
	public float radius;

	public FShape_Circle(float radius) : this(Vector2.zero, radius) {
	}

	public FShape_Circle(Vector2 centre, float radius) {
		this.centre = centre;
		this.radius = radius;
	}

	public override Vector2 ClosestPoint(Vector2 p) {
		Vector2 d = p - centre;
		// A point inside or on the circle is its own closest point.
		if (d.magnitude <= radius) {
			return p;
		}
		return centre + d.normalized * radius;
	}

	protected override float EdgeDistance(Vector2 direction) {
		return radius;
	}
}
