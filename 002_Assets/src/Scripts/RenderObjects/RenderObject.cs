using System.Collections.Generic;
using Priralin;
using UnityEngine;

/// <summary>
/// Base of every render object: the visual of one DEObject.  A render object holds child render objects and
/// handlers; the default Update, Shutdown, Reposition, Recreate and ApplyTintColor pass the call on to them.
/// </summary>
public class RenderObject
{
	public readonly DEObject deObject;

	public RenderObject parent;

	private List<RenderObject> children = new List<RenderObject>();

	private List<RenderObjectHandler> handlers = new List<RenderObjectHandler>();

	private bool _isSelected;

	public RenderObject(DEObject deObject)
	{
		this.deObject = deObject;
	}

	public bool isSelected
	{
		get
		{
			return _isSelected;
		}
	}

	public void AddChild(RenderObject child)
	{
		child.parent = this;
		children.Add(child);
	}

	public void AddHandler(RenderObjectHandler handler)
	{
		handler.owner = this;
		handlers.Add(handler);
	}

	public T GetFirstChild<T>() where T : RenderObject
	{
		for (int i = 0; i < children.Count; i++)
		{
			if (children[i] is T)
			{
				return children[i] as T;
			}
		}
		return null;
	}

	public void RemoveFirst<T>() where T : RenderObject
	{
		T child = GetFirstChild<T>();
		if (child != null)
		{
			children.Remove(child);
			child.Shutdown();
		}
	}

	public void ShutdownAndRemoveChildrenOfType<T>() where T : RenderObject
	{
		for (int i = children.Count - 1; i >= 0; i--)
		{
			if (children[i] is T)
			{
				RenderObject child = children[i];
				children.RemoveAt(i);
				child.Shutdown();
			}
		}
	}

	public void UpdateChildrenAndHandlers()
	{
		for (int i = 0; i < handlers.Count; i++)
		{
			handlers[i].Update();
		}
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Update();
		}
	}

	public virtual void Update()
	{
		UpdateChildrenAndHandlers();
	}

	public virtual void Shutdown()
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Shutdown();
		}
		children.Clear();
		handlers.Clear();
		RenderObjectManager.Remove(this);
	}

	public virtual void Reposition()
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Reposition();
		}
	}

	public virtual void Recreate()
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].Recreate();
		}
	}

	public virtual void ApplyTintColor(Color tintColor)
	{
		for (int i = 0; i < children.Count; i++)
		{
			children[i].ApplyTintColor(tintColor);
		}
	}

	public virtual UIControl_DrawCall GetDrawCall()
	{
		return null;
	}

	/// <summary>
	/// Shows the selection arrows around this object (and every other selected or moving structure), or hides them.
	/// </summary>
	public void EnableArrows(bool enable)
	{
		if (!enable)
		{
			RemoveFirst<RenderObject_SelectionArrows>();
		}
		else if (GetFirstChild<RenderObject_SelectionArrows>() == null)
		{
			AddChild(new RenderObject_SelectionArrows(deObject));
		}
	}

	public void SetSelected(bool selected)
	{
		_isSelected = selected;
	}
}
