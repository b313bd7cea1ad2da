using UnityEngine;

// The 2D area an object takes on the map (in tiles): a rectangle or a circle about its centre.
public abstract class FShape {
	public Vector2 centre { get; set; }

	// The point of the shape (edge or inside) nearest to p.
	public abstract Vector2 ClosestPoint(Vector2 p);

	// How far the edge is from the centre in the given (unit) direction.
	protected abstract float EdgeDistance(Vector2 direction);

	public bool Collide(FShape other) {
		FShape_Circle circle = other as FShape_Circle;
		if (circle != null) {
			return (ClosestPoint(circle.centre) - circle.centre).sqrMagnitude < circle.radius * circle.radius;
		}
		if (this is FShape_Circle) {
			return other.Collide(this);
		}
		FShape_Rect a = (FShape_Rect)this;
		FShape_Rect b = (FShape_Rect)other;
		return a.topLeft.x < b.bottomRight.x && b.topLeft.x < a.bottomRight.x
			&& a.topLeft.y < b.bottomRight.y && b.topLeft.y < a.bottomRight.y;
	}

	// One of 'depth' points spread over the quarter of the edge that faces 'from', half a tile outside the shape, so
	// that units coming from there gather around the shape instead of on one spot. 'counter' picks the point.
	public Vector2 FlockingPoint(Vector2 from, int depth, int counter) {
		Vector2 toFrom = from - centre;
		float facing = Mathf.Atan2(toFrom.y, toFrom.x);
		float angle = facing + ((counter % depth) - (depth - 1) * 0.5f) * (Mathf.PI * 0.5f / depth);
		Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
		return centre + direction * (EdgeDistance(direction) + 0.5f);
	}
}
