namespace Priralin
{
	using UnityEngine;
	
	/// <summary>
	/// This is a base class for all renderable controls (ie Labels, Sprites, 
	/// spinners et al). These controls are meant to be parented
	/// only by DrawCall controls, and rely on this when they need to find
	/// a texture or another drawcall (but never a gameObject). These controls
	/// hand out vertices and other rendering info to these DrawCall controls
	/// when rebuilding, who then draws the vertices to their corresponding
	/// game object. This allows for minimal batching of drawcalls and
	/// total control over the rendering pipeline.
	/// </summary>
	public abstract class UIControl_Drawable : UIControl_Container
	{
		protected UIControl_Drawable() {}
		
		public override Rect dimensions 
		{
			set
			{
				_dimensions = value;
				DrawCallChanged();
			}
		}
		
		/// <summary>
		/// Draw the specified vertices along with metadata (such as a texture pointer) into the collection objects.
		/// </summary>
		/// <param name='texture'>
		/// The texture this control takes at as a base for rendering
		/// </param>
		/// <param name='vertices'>
		/// Add new vertices from this control to the existing vertices
		/// </param>
		/// <param name='uvs'>
		/// Add new UV coordinates from this control to the existing uvs
		/// </param>
		/// <param name='indices'>
		/// Add new indices from this control to the existing vertices
		/// </param>
		/// <param name='colors'>
		/// Add new colors from this control to the existing vertices
		/// </param>
		public abstract void Draw(Texture2D texture, UIVEList<Vector3> vertices, 
		                          UIVEList<Vector2> uvs, UIVEList<int> indices, 
		                          UIVEList<Color> colors);
		
		public override void OnRemove ()
		{
			base.OnRemove();
			// Since we're removed, let the nearest parent drawCall know that we're gone so it can update its mesh
			if(visible)
				DrawCallChanged();
		}
		
		/// <summary>
		/// Gets the texture atlas from the nearest parent Draw Call.
		/// </summary>
		/// <returns>
		/// The texture atlas.
		/// </returns>
		public UITextureAtlas GetTextureAtlas()
		{
			UIControl_DrawCall drawCall = FindDrawCall();
			if(drawCall != null)
				return drawCall.atlas;
			return null;
		}
	}
	
} // namespace
