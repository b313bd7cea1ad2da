/*
 * Covers a structure's outer bounds with one floor tile control per map cell, added to
 * Map.mapTiles. Each tile is picked at random from the numbered variants of a base sprite name in
 * the map tile atlas. CreateRender builds and positions the tiles, then sets their sort order;
 * DestroyRender removes them and nulls the arrays, which subclasses test to decide whether to
 * build again. ApplyTintColor is overridden to do nothing, so floors ignore tints.
 */
using UnityEngine;
using Priralin; 

public class RenderObject_StructureFloor : RenderObject
{
	protected Priralin.UIControl[] sprites;
	protected Priralin.UISprite[] uiSprites;
	private UIControl_DrawCall drawCall;
	protected string spriteBaseName;

	/// <summary>
	/// Protected so that only subclasses create floors, each supplying its sprite base name.
	/// </summary>
	protected RenderObject_StructureFloor(DEObject_Structure o, string spriteBaseName) : base(o) 
	{ 
		this.spriteBaseName = spriteBaseName;
	}

	protected void CreateRender()
	{
		FShape_Rect rect = deObject.outerBounds;
		int height = (int) rect.size.y;
		int width = (int) rect.size.x;
		int count = height*width; 
		sprites = new UIControl[count];
		uiSprites = new UISprite[count];
		UITextureAtlas atlas = Map.mapTiles.atlas;

		int spriteCount = 0;

		// Counts consecutive variants name_0, name_1, …. With three present, each cell takes
		// DE.random.Next(0,3), so 0–2. With none, the bare base name is used.
		while (atlas.FindSprite(spriteBaseName + "_" + spriteCount) != null)
		{
			spriteCount ++;
		}

		for(int i=0; i<count; ++i)
		{
			string spriteId = spriteCount > 0 ? spriteBaseName + "_" + DE.random.Next(0, spriteCount) : spriteBaseName;
			UISprite sprite = atlas.FindSprite(spriteId);
			if (sprite == null)
			{
				Debug.LogError("Couldn't locate sprite " + spriteId);
				return;
			}
			
			uiSprites[i] = sprite;
			UIControl_Container cont = UISystem.CreateControl<UIControl_Container>("spriteTemplate");
			if (cont == null)
			{
				Debug.LogError("Unable to create map tile control");
				return;
			}
			cont.MakeInfoUnique();
			cont.info.spriteId = spriteId;
			cont.info.size = sprite.originalWidth + "," + sprite.originalHeight;
			cont.info.spriteId = spriteId;
			sprites[i] = cont;
		}
		
		RepositionControls();
		
		for(int i=0; i<sprites.Length; ++i)
		{
			// With far 0 and near 1, the sort order is (50 − x + y)/100 of the tile's map
			// position; for example (50,0) gives 0.
			sprites[i].info.sortOrder = RenderObject_Sprite_Structure.ComputeZOffset(Map.UIToMap(sprites[i].position), 0, 1);
			Map.mapTiles.Add(sprites[i]);
		}
	}
	
	private void RepositionControls()
	{
		if (uiSprites == null && sprites == null)
		{
			return;
		}

		FShape_Rect rect = deObject.outerBounds;
		int height = (int) rect.size.y;
		int width = (int) rect.size.x;
		int count = height*width; 

		for(int index=0; index<count; ++index)
		{
			Priralin.UIControl cont = sprites[index];
			cont.MakeInfoUnique();
			// Cells are in row-major order: with width 3, index 4 maps to topLeft plus (1,1).
			float x = rect.topLeft.x + index % width;
			float y = rect.topLeft.y + index / width;
			Vector2 pos = Map.MapToUI(new Vector2(x, y));
			int px = (int) pos.x;
			int py = (int) pos.y;
			// Raises the control by how much taller the sprite is than a tile, then by half a
			// tile, so tall sprites sit on their cell.
			py -= (uiSprites[index].originalHeight - Map.tileHeightPixels);
			cont.info.offset = px + "," + (py-Map.tileHeightPixels/2);
			cont.Reposition();
		}
	}
	
	protected void DestroyRender()
	{
		for(int i=0; sprites != null && i<sprites.Length; ++i)
		{
			sprites[i].RemoveFromTree();
			sprites[i] = null;
		}

		sprites = null;
		uiSprites = null;

		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
		}
	}

	public override void Shutdown ()
	{
		// The base shutdown runs before the tile controls are removed.
		base.Shutdown ();
		DestroyRender();
	}

	public override void Reposition ()
	{
		RepositionControls();
		base.Reposition ();
	}

	public override void ApplyTintColor(Color tintColor)
	{
	}
}
