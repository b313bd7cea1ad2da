using UnityEngine;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Render object for rendering a connection between structures.  
/// </summary>
public class RenderObject_Connection : RenderObject_Sprite_Structure
{
	private enum ConnectionType
	{
		Invalid = 0,
		BJ = 1,
		TSE = 2,
		TSW = 3,
		TNE = 4,
		TNW = 5,
		CS = 6,
		CW = 7,
		CN = 8,
		CE = 9,
		WE = 10,
		WES = 11,
		WEN = 12,
		NS = 13,
		NSS = 14,
		NSN = 15
	}


	/// <summary>
	/// An id of the current sprite.
	/// </summary>
	private string currentSpriteId = null;

	/// <summary>
	/// Offset on the map for the north.
	/// </summary>
	private readonly Vector2 northOffset = new Vector2(1, -1);
	
	/// <summary>
	/// Offset on the map for the northeast.
	/// </summary>
	private readonly Vector2 northEastOffset = new Vector2(1, 0);

	/// <summary>
	/// Offset on the map for the east.
	/// </summary>
	private readonly Vector2 eastOffset = new Vector2(1, 1);

	/// <summary>
	/// Offset on the map for the southeast.
	/// </summary>
	private readonly Vector2 southEastOffset = new Vector2(0, 1);

	/// <summary>
	/// Offset on the map for the south.
	/// </summary>
	private readonly Vector2 southOffset = new Vector2(-1, 1);

	/// <summary>
	/// Offset on the map for the southwest.
	/// </summary>
	private readonly Vector2 southWestOffset = new Vector2(-1, 0);

	/// <summary>
	/// Offset on the map for the west.
	/// </summary>
	private readonly Vector2 westOffset = new Vector2(-1, -1);

	/// <summary>
	/// Offset on the map for the northwest.
	/// </summary>
	private readonly Vector2 northWestOffset = new Vector2(0, -1);

	/// <summary>
	/// Previous position (for detecting when to update neighbors).
	/// </summary>
	private Vector2 prevPos;

	/// <summary>
	/// The previous level (for detecting when to update neighbors).
	/// </summary>
	private int prevLevel = -1;
	
	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_Connection"/> class.
	/// </summary>
	/// <param name="obj">Object.</param>
	public RenderObject_Connection(DEObject_Connection obj) : base(obj) 
	{
	}

	/// <Docs>
	/// Gets the sprite identifier for the level that this structure is on.
	/// </Docs>
	public override string GetSpriteIdForLevel()
	{
		if (currentSpriteId == null)
		{
			currentSpriteId = ComputeSpriteId();
		}
		
		return currentSpriteId;
	}

	private bool HasConnectionAtPosition(Vector2 p)
	{
		int navIndex = Map.PositionToTileIndex(p);
		if (navIndex < 0 || navIndex >= deObject.world.navigationGrid.Length)
		{
			return false;
		}

		DEObject_Connection conn = deObject.world.navigationGrid[navIndex] as DEObject_Connection;
		if (conn != null)
		{
			return true;
		}

		// we couldn't find it in the navigation grid, look for it in the list of all objects in the room.
		DEGameState w = deObject.world;
		for (int i = 0; i < w.ObjectCount(); ++i)
		{
			conn = w.GetObjectByIndex(i) as DEObject_Connection;
			if (conn != null && Map.PositionToTileIndex(conn.position2D) == navIndex)
			{
				return true;
			}
		}

		return false;
	}

	private ConnectionType ComputeConnectionType()
	{
		bool nw = HasConnectionAtPosition(this.deObject.position2D + northWestOffset);
		bool ne = HasConnectionAtPosition(this.deObject.position2D + northEastOffset);
		bool sw = HasConnectionAtPosition(this.deObject.position2D + southWestOffset);
		bool se = HasConnectionAtPosition(this.deObject.position2D + southEastOffset);

		if (nw && ne && sw && se)
		{
			return ConnectionType.BJ;
		}

		if (nw && ne && sw)
		{
			return ConnectionType.TSE;
		}

		if (nw && ne && se)
		{
			return ConnectionType.TSW;
		}

		if (se && sw && ne)
		{
			return ConnectionType.TNW;
		}

		if (se && sw && nw)
		{
			return ConnectionType.TNE;
		}

		if (se && sw)
		{
			return ConnectionType.CS;
		}

		if (sw && nw)
		{
			return ConnectionType.CW;
		}

		if (nw && ne)
		{
			return ConnectionType.CN;
		}

		if (se && ne)
		{
			return ConnectionType.CE;
		}

		if (sw || ne)
		{
			if (HasConnectionAtPosition(deObject.position2D + northEastOffset) &&
			    HasConnectionAtPosition(deObject.position2D + northEastOffset + northWestOffset) &&
			    HasConnectionAtPosition(deObject.position2D + northEastOffset + southEastOffset))
			{
				return ConnectionType.WEN;
			}

			if (HasConnectionAtPosition(deObject.position2D + southWestOffset) &&
			    HasConnectionAtPosition(deObject.position2D + southWestOffset + northWestOffset) &&
			    HasConnectionAtPosition(deObject.position2D + southWestOffset + southEastOffset))
			{
				return ConnectionType.WES;
			}

			return ConnectionType.WE;
		}
		
		if (HasConnectionAtPosition(deObject.position2D + northWestOffset) &&
		    HasConnectionAtPosition(deObject.position2D + northWestOffset + northEastOffset) &&
		    HasConnectionAtPosition(deObject.position2D + northWestOffset + southWestOffset))
		{
			return ConnectionType.NSN;
		}
		
		if (HasConnectionAtPosition(deObject.position2D + southEastOffset) &&
		    HasConnectionAtPosition(deObject.position2D + southEastOffset + northEastOffset) &&
		    HasConnectionAtPosition(deObject.position2D + southEastOffset + southWestOffset))
		{
			return ConnectionType.NSS;
		}
		
		return ConnectionType.NS;
	}

	/// <summary>
	/// Computes the sprite type.
	/// </summary>
	/// <returns>The sprite type.</returns>
	public string ComputeSpriteId()
	{
		string sprite = deObject.spreadsheet.spritePrefix;

		ConnectionType t = ComputeConnectionType();

		switch (t)
		{
			case ConnectionType.BJ:
				sprite += "_J";
				break;
			case ConnectionType.TSE:
				sprite += "_TSE";
				break;
			case ConnectionType.TSW:
				sprite += "_TSW";
				break;
			case ConnectionType.TNW:
				sprite += "_TNW";
				break;
			case ConnectionType.TNE:
				sprite += "_TNE";
				break;
			case ConnectionType.CS:
				sprite += "_CS";
				break;
			case ConnectionType.CW:
				sprite += "_CW";
				break;
			case ConnectionType.CN:
				sprite += "_CN";
				break;
			case ConnectionType.CE:
				sprite += "_CE";
				break;
			case ConnectionType.WE:
				sprite += "_WE";
				break;
			case ConnectionType.WES:
				sprite += "_WES";
				break;
			case ConnectionType.WEN:
				sprite += "_WEN";
				break;
			case ConnectionType.NSS:
				sprite += "_NSS";
				break;
			case ConnectionType.NSN:
				sprite += "_NSN";
				break;
			case ConnectionType.NS:
				// no changes needed
				break;
			case ConnectionType.Invalid:
				DEDebug.LogError("Connection type is invalid");
				break;
		}

		sprite = sprite + "_L_" + DE.Min(deObject.level, deObject.spreadsheet.maxLevel);

		return sprite;
	}

	/// <summary>
	/// Creates the draw call control.
	/// </summary>
	/// <returns>The UIControl_DrawCall instance's draw call.</returns>
	public override UIControl_DrawCall CreateDrawCallControl()
	{
		UIControl_DrawCall d = base.CreateDrawCallControl();

		// update the sprite to make sure our ks are correct
		if (d != null)
		{
			currentSpriteId = GetSpriteIdForLevel();
		}
		else
		{
			currentSpriteId = null;
		}

		return d;
	}

	/// <summary>
	/// Updates the sprite given our updated  surroundings.
	/// </summary>
	public void UpdateSprite()
	{
		currentSpriteId = ComputeSpriteId();

		// recreate our drawcall to make sure the same changes happen.
		DestroyDrawCall();
		CreateDrawCall();

		AddKsIfNecessary();
	}
	
	private void AddKsIfNecessary()
	{
		if (drawCall == null)
		{
			return;
		}

		if (HasConnectionAtPosition(deObject.position2D + northOffset) &&
		    HasConnectionAtPosition(deObject.position2D + northEastOffset) &&
			!HasConnectionAtPosition(deObject.position2D + northWestOffset))
		{
			AddK("_KE_");
		}

		if (HasConnectionAtPosition(deObject.position2D + northEastOffset) &&
		    HasConnectionAtPosition(deObject.position2D + eastOffset) &&
		    !HasConnectionAtPosition(deObject.position2D + southEastOffset))
		{
			AddK("_KN_");
		}

		if (HasConnectionAtPosition(deObject.position2D + eastOffset) &&
		    HasConnectionAtPosition(deObject.position2D + southEastOffset) && 
		    !HasConnectionAtPosition(deObject.position2D + northEastOffset))
		{
			AddK("_KS_");
		}


		if (HasConnectionAtPosition(deObject.position2D + northWestOffset) &&
		    HasConnectionAtPosition(deObject.position2D + northOffset) && 
		    !HasConnectionAtPosition(deObject.position2D + northEastOffset))
		{
			AddK("_KW_");
		}
	}

	private void AddK(string middleName)
	{
		string spriteId = deObject.spreadsheet.spritePrefix + middleName + "L_" + DE.Min(deObject.level, deObject.spreadsheet.maxLevel);
		UISprite sprite = drawCall.atlas.FindSprite(spriteId);

		if (sprite == null)
		{
			DEDebug.LogError("spriteId=" + spriteId + " was not found in atlas " + drawCall.atlas.texturePath);
			return;
		}

		UIControl_Sprite control = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		control.MakeInfoUnique();
		control.info.preserveSpriteDimensions = true;
		control.info.align = "top left";
		control.info.spriteId = spriteId;
		control.info.offset = "" + -sprite.GetXOffset() + "," + -sprite.GetYOffset();
		control.info.zOffset = -2;
		drawCall.Add(control);
	}

	private void UpdateSpritesAtPos(Vector2 pos)
	{
		if (deObject != null)
		{
			List<DEObject_Connection> conns = deObject.world.GetObjectsAtPosition<DEObject_Connection>(pos);

			for (int i = 0; conns != null && i < conns.Count; ++i)
			{
				RenderObject_Connection roc = conns[i].renderObject as RenderObject_Connection;
				
				if (roc != null)
				{
					roc.UpdateSprite();
				}
			}
		}
	}

	/// <Docs>Update is called every frame.</Docs>
	public override void Update()
	{
		base.Update();

		if (prevLevel != deObject.level)
		{
			UpdateSprite();

			// Added delay for level changes because when power lines spawn a level it causes it to be slow!
			if (deObject.world.updateCount > 2)
			{
				UpdateSpritesAtPos(deObject.position2D + southWestOffset);
				UpdateSpritesAtPos(deObject.position2D + southEastOffset);
				UpdateSpritesAtPos(deObject.position2D + northEastOffset);
				UpdateSpritesAtPos(deObject.position2D + northWestOffset);
			}

			prevLevel = deObject.level;
		}

		if (prevPos != deObject.position2D)
		{
			UpdateSprite();

			// Added delay for level changes because when power lines spawn a level it causes it to be slow!
			if (deObject.world.updateCount > 2)
			{
				UpdateSpritesAtPos(prevPos + southWestOffset);
				UpdateSpritesAtPos(prevPos + southEastOffset);
				UpdateSpritesAtPos(prevPos + northWestOffset);
				UpdateSpritesAtPos(prevPos + northEastOffset);
				UpdateSpritesAtPos(prevPos + northOffset);
				UpdateSpritesAtPos(prevPos + eastOffset);
				UpdateSpritesAtPos(prevPos + westOffset);
				UpdateSpritesAtPos(prevPos + southOffset);

				UpdateSpritesAtPos(deObject.position2D + southWestOffset);
				UpdateSpritesAtPos(deObject.position2D + southEastOffset);
				UpdateSpritesAtPos(deObject.position2D + northWestOffset);
				UpdateSpritesAtPos(deObject.position2D + northEastOffset);
				UpdateSpritesAtPos(deObject.position2D + northOffset);
				UpdateSpritesAtPos(deObject.position2D + southOffset);
				UpdateSpritesAtPos(deObject.position2D + eastOffset);
				UpdateSpritesAtPos(deObject.position2D + westOffset);
			}

			prevPos = deObject.position2D;
		}
	}

	/// <Docs>
	/// Updates the draw order.  
	/// For 2D games, this updates the z offset.
	/// </Docs>
	public override void UpdateDrawOrder()
	{
		if (drawCall != null)
		{
			drawCall.info.zOffset = ComputeZOffset(this.deObject.position2D, (((float)50) * 4) - 2, 197);
			drawCall.info.zOffset += this.deObject.position2D.x / 50;
		}
	}

	/// <summary>
	/// Destroys and re-creates this object.  
	/// Use this after changing spreadsheet settings and such, since RenderObject attributes are normally cached
	/// for performance.
	/// </summary>
	public override void Recreate()
	{
		base.Recreate();
		this.UpdateSprite();
	}
}
