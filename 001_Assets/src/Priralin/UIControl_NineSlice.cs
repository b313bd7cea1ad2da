using UnityEngine;

namespace Priralin
{
	/// <summary>
	/// A nine slice is a sprite that may be scaled freely while retaining its original "perfect" aspect ratio.
	/// The inner part of the sprite is where all the scaling occurs - the sides and the edges remain untarnished
	/// by the duress put upon them as the shape of the sprite changes.
	/// </summary>
	public class UIControl_NineSlice : UIControl_Sprite
	{
		
		public UIControl_NineSlice() {}
	
		private UISprite.UITextureBorders GetBordersFromAtlas()
		{
			UISprite.UITextureBorders borders = null;
			UITextureAtlas atlas = GetTextureAtlas();
			if(atlas != null)
			{
				if(info.spriteId != null)
				{
					atlas.GetBorders(info.spriteId, ref borders);
				}
				else
					Debug.LogError("NineSlice controls need to have a sprite property.");
			}
			else
				Debug.LogError("Could not find texture atlas. Is this control under a draw call?");
			return borders;
		}
		
		/// <summary>
		/// Given a top border dimension and the nineslice's settings for scaling border size (if any), returns the
		/// scaling ratio that will determine how big the borders will be when the sprite is drawn. If no borderSize option
		/// is found, or for whatever reason the ratio cannot be computed, this will return 1.0f.
		/// </summary>
		/// <returns>
		/// The border scale.
		/// </returns>
		/// <param name='topBorder'>
		/// Original top border size.
		/// </param>
		private float GetBorderScale(float topBorder)
		{
			float ret = 1f;
			if(info.borderSize != null && parent != null && topBorder != 0)
			{
				float loadedValue = 0f;
				var rect = parent.dimensions;
				if(ReadEncodedDimension(info.borderSize, rect, false, ref loadedValue))
					ret = loadedValue / topBorder;
			}			
			return ret;
		}
		
		public override void Draw (Texture2D texture, UIVEList<Vector3> vertices, 
		                           UIVEList<Vector2> uvlist, UIVEList<int> indices, UIVEList<Color> colors)
		{
			bool flipV = info.flipUVsVertically;
			bool flipH = info.flipUVsHorizontally;
			
			Rect pixelPerfect = UISystem.MakePixelPerfect(this.ComputeRenderRect());
			
			UISprite.UITextureBorders localBorders = GetBordersFromAtlas();
			
			if(localBorders == null)
			{
				Debug.LogError("borders is null for control " + info.id);
				return;
			}
			UISprite.UITextureBorders globalBorders = new UISprite.UITextureBorders(localBorders.left / texture.width, localBorders.right / texture.width,
			                                        localBorders.top / texture.height, localBorders.bottom / texture.height);
			float borderScale = GetBorderScale(localBorders.top);
			localBorders.left   *= borderScale;
			localBorders.right  *= borderScale;
			localBorders.top    *= borderScale;
			localBorders.bottom *= borderScale;
			
			Color color = info.GetColor(Color.white);
			float zOffsets = CalcZOffset();
			
	//                      |  L  |        U        |  R  |
			// top_left     | 0,0 | xl,0    0,0     | 0,0 |
			// upper        | 0,0 | xl,0    wu,0    | 0,0 |
			// upper_right  | 0,0 | 0,0     0,0      xr,0|
			// left         | 0,0 | xl,0    0,yu    | 0,0 |
			// center       | 0,0 | xl,0    wu,0    | 0,0 |
			// right        | 0,0 | 0,0     0,0     | 0,0 |
			// lower_left   | 0,yu| 0,yu    0,yu    | 0,0 |
			// lower        | 0,yu| xl,yu   wu,yu   | 0,0 |
			// lower_right  | 0,yu| 0,0     0,0     | 0,0 |
			// where wu = 1.f - xl - xr. and yu = 1.f - yd
			
			Rect subRect = new Rect(pixelPerfect.x, pixelPerfect.y, localBorders.left, localBorders.top);
			Rect uvSubRect = new Rect(uvs.x, uvs.yMax - globalBorders.bottom, globalBorders.left, globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
	
			subRect = new Rect(pixelPerfect.x + localBorders.left, pixelPerfect.y, pixelPerfect.width - localBorders.left - localBorders.right, localBorders.top);
			uvSubRect = new Rect(uvs.x + globalBorders.left, uvs.yMax - globalBorders.bottom, uvs.width - globalBorders.left - globalBorders.right, globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
		
			subRect = new Rect(pixelPerfect.x + pixelPerfect.width - localBorders.right, pixelPerfect.y, localBorders.right, localBorders.top);
			uvSubRect = new Rect(uvs.xMax - globalBorders.right, uvs.yMax - globalBorders.bottom, globalBorders.right, globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
			
			subRect = new Rect(pixelPerfect.x, pixelPerfect.y + localBorders.top, localBorders.left, pixelPerfect.height - localBorders.top - localBorders.bottom);
			uvSubRect = new Rect(uvs.x, uvs.y + globalBorders.top, globalBorders.left, uvs.height - globalBorders.top - globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
			
			subRect = new Rect(pixelPerfect.x + localBorders.left, pixelPerfect.y + localBorders.top, pixelPerfect.width - localBorders.left - localBorders.right, pixelPerfect.height - localBorders.top - localBorders.bottom);
			uvSubRect = new Rect(uvs.x + globalBorders.left, uvs.y + globalBorders.top, uvs.width - globalBorders.left - globalBorders.right, uvs.height - globalBorders.top - globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
			
			subRect = new Rect(pixelPerfect.x + pixelPerfect.width - localBorders.right, pixelPerfect.y + localBorders.top, localBorders.right, pixelPerfect.height - localBorders.top - localBorders.bottom);
			uvSubRect = new Rect(uvs.xMax - globalBorders.right, uvs.y + globalBorders.top, globalBorders.right, uvs.height - globalBorders.top - globalBorders.bottom);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);

			subRect = new Rect(pixelPerfect.x, pixelPerfect.y + pixelPerfect.height - localBorders.bottom, localBorders.left, localBorders.bottom);
			uvSubRect = new Rect(uvs.x, uvs.y, globalBorders.left, globalBorders.top);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
			
			subRect = new Rect(pixelPerfect.x + (localBorders.left), pixelPerfect.y + pixelPerfect.height - localBorders.bottom, pixelPerfect.width - localBorders.left - localBorders.right, localBorders.bottom);
			uvSubRect = new Rect(uvs.x + globalBorders.left, uvs.y, uvs.width - globalBorders.left - globalBorders.right, globalBorders.top);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
		
			subRect = new Rect(pixelPerfect.x + pixelPerfect.width - localBorders.right, pixelPerfect.y + pixelPerfect.height - localBorders.bottom, localBorders.right, localBorders.bottom);
			uvSubRect = new Rect(uvs.xMax - globalBorders.right, uvs.y, globalBorders.right, globalBorders.top);
			UIControl_Sprite.Draw(subRect, zOffsets, color, vertices, uvlist, indices, colors, uvSubRect, flipH, flipV, false);
		}
	}
} // namespace
