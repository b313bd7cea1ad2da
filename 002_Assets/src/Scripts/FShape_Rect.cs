using UnityEngine;

// A rectangle of the given size, about its centre.
public class FShape_Rect : FShape {
	public Vector2 size { get; set; }

	public FShape_Rect(Vector2 size) : this(Vector2.zero, size) {
	}

	public FShape_Rect(Vector2 centre, Vector2 size) {
		this.centre = centre;
		this.size = size;
	}

	public Vector2 topLeft {
		get { return centre - size * 0.5f; }
	}

	public Vector2 bottomRight {
		get { return centre + size * 0.5f; }
	}

	// The smallest rectangle holding the shape.
	public static FShape_Rect CreateBoundingRect(FShape shape) {
		FShape_Circle circle = shape as FShape_Circle;
		if (circle != null) {
			return new FShape_Rect(circle.centre, Vector2.one * circle.radius * 2);
		}
		FShape_Rect rect = (FShape_Rect)shape;
		return new FShape_Rect(rect.centre, rect.size);
	}

	// Top and left edges inside, bottom and right outside: the tiles x1 <= x < x2 and y1 <= y < y2.
	public bool ContainsPoint(Vector2 p) {
		return p.x >= topLeft.x && p.x < bottomRight.x && p.y >= topLeft.y && p.y < bottomRight.y;
	}

	// Grows to hold the other rectangle too.
	public void GrowToFit(FShape_Rect other) {
		Vector2 tl = new Vector2(Mathf.Min(topLeft.x, other.topLeft.x), Mathf.Min(topLeft.y, other.topLeft.y));
		Vector2 br = new Vector2(Mathf.Max(bottomRight.x, other.bottomRight.x), Mathf.Max(bottomRight.y, other.bottomRight.y));
		centre = (tl + br) * 0.5f;
		size = br - tl;
	}

	// The point at fraction t (0..1) of the way round the edge, clockwise from the top-left corner.
	public Vector2 ClockwiseEdgePosition(float t) {
		float d = t * 2 * (size.x + size.y);
		if (d < size.x) {
			return topLeft + new Vector2(d, 0);
		}
		d -= size.x;
		if (d < size.y) {
			return new Vector2(bottomRight.x, topLeft.y + d);
		}
		d -= size.y;
		if (d < size.x) {
			return bottomRight - new Vector2(d, 0);
		}
		d -= size.x;
		return new Vector2(topLeft.x, bottomRight.y - d);
	}

	public override Vector2 ClosestPoint(Vector2 p) {
		return new Vector2(Mathf.Clamp(p.x, topLeft.x, bottomRight.x), Mathf.Clamp(p.y, topLeft.y, bottomRight.y));
	}

	protected override float EdgeDistance(Vector2 direction) {
		float toSide = Mathf.Abs(direction.x) > 0.0001f ? size.x * 0.5f / Mathf.Abs(direction.x) : float.MaxValue;
		float toTop = Mathf.Abs(direction.y) > 0.0001f ? size.y * 0.5f / Mathf.Abs(direction.y) : float.MaxValue;
		return Mathf.Min(toSide, toTop);
	}
}
