/// <summary>
/// A piece of behaviour attached to a render object (see RenderObject.AddHandler), updated every frame before the
/// render object's children.
/// </summary>
public abstract class RenderObjectHandler
{
	public RenderObject owner;

	public abstract void Update();
}
