using UnityEngine;
using Priralin;

public class UISprite3DPoint
{
	public string id;
	private Vector3 v;

	/**
	 * Constructor
	 */
	public UISprite3DPoint(){}

	public double x
	{
	    get
		{
			return this.v.x;
		}
	    set
		{
			this.v.x = (float)value;
		}
	}

	public double y
	{
	    get 
		{
			return this.v.y;
		}
	    set
		{
			this.v.y = (float)value;
		}
	}

	public double z
	{
	    get
		{
			return this.v.z;
		}
	    set
		{
			this.v.z = (float)value;
		}
	}

	public Vector3 Get()
	{
		// Expose the vector as a struct type
		return this.v;
	}

	public void Set(Vector3 v){
		// Allow programmatic update of the vector
		this.v = v;
	}

	public UISprite3DPoint Copy()
	{
		// Create a copy of this point
		UISprite3DPoint p = new UISprite3DPoint();
		p.id = this.id;
		p.v = new Vector3(this.v.x, this.v.y, this.v.z);
		return p;
	}
}

public class UISpriteGeometryData
{
	public UISprite3DPoint[] points;

	/**
	 * Constructor
	 */
	public UISpriteGeometryData(){}

	public int pointCount
	{
		get
		{
			return (this.points == null) ? 0 : this.points.Length;
		}
	}

	public UISpriteGeometryData Copy()
	{
		// Create a copy of this object
		UISpriteGeometryData g = new UISpriteGeometryData();
		if (this.points != null)
		{
			g.points = new UISprite3DPoint[this.points.Length];
			for (int i=0; i<this.points.Length; i++)
			{
				g.points[i] = this.points[i].Copy();
			}
		}
		return g;
	}

	public void Add(UISprite3DPoint item)
	{
		// Add the given item
		if (this.points == null)
		{
			// Empty point list - create it
			this.points = new UISprite3DPoint[0];
		}
		System.Collections.Generic.List<UISprite3DPoint> list = 
			new System.Collections.Generic.List<UISprite3DPoint>(this.points);
		list.Add(item);

		this.points = list.ToArray();
	}

	public UISprite3DPoint GetPointByIndex(int index)
	{
		// Return the point with the given index (0-based index)
		return this.points[index];
	}

	public void DeletePointByIndex(int index)
	{
		System.Collections.Generic.List<UISprite3DPoint> list = 
			new System.Collections.Generic.List<UISprite3DPoint>(this.points);
		list.RemoveAt(index);

		this.points = list.ToArray();
		if (this.points.Length == 0)
		{
			this.points = null;
		}
	}

	public UISprite3DPoint GetPointById(string id)
	{
		// Find the point with the given #id
		for (int i=0; i<this.pointCount; i++)
		{
			if (this.points[i].id == id)
			{
				return this.points[i];
			}
		}
		return null;
	}

}
