using UnityEngine;
using Priralin;

/// <summary>
/// Static class to show debug sprites/circles/tiles/grids/etc.
/// </summary>
public class DebugRender
{
	private static UIControl_DrawCall drawCall = null;

	private static UIControl_DrawCall GetDrawCall()
	{
		if (drawCall == null)
		{
			drawCall = UISystem.CreateControl<UIControl_DrawCall>("mapDrawCall");
			Map.mapRoot.Add(drawCall);
			drawCall.info.zOffset = 0;
			#if UNITY_EDITOR
			drawCall.GetGameObject().transform.name = "Debug DrawCall";
			#endif
		}
		return drawCall;
	}

	/// <summary>
	/// Gets called at the start of DEUpdate's FindInputManager.
	/// Get's rid of all old rendered objects, allowing you to create new ones, but no leftovers.
	/// </summary>
	public static void FrameStart()
	{
		// remove everything from the current draw call.
		if (drawCall != null)
		{
			drawCall.RemoveAll();
		}
	}

	/// <summary>
	/// Gets called by MainController when a new scene/room is instantiated.
	/// Removes the drawcall from the tree and null's it out.
	/// </summary>
	public static void Reset()
	{
		if (drawCall != null)
		{
			drawCall.RemoveFromTree();
			drawCall = null;
		}
	}

	/// <summary>
	/// Draw a debug tile at the specified position.
	/// </summary>
	/// <param name="pos">Position.</param>
	public static void DrawTile(Vector2 pos)
	{
		DrawTile(pos, Color.white);
	}

	/// <summary>
	/// Draw a debug tile at the specified position with the specified color.
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="color">Color.</param>
	public static void DrawTile(Vector2 pos, Color color)
	{
		RenderSprite("debug_tile", pos, color);
	}

	/// <summary>
	/// Draw a debug marker at the specified position.
	/// </summary>
	/// <param name="pos">Position.</param>
	public static void DrawMarker(Vector3 pos)
	{
		DrawMarker(pos, Color.white);
	}

	/// <summary>
	/// Draw a debug marker at the specified position with the specified color.
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="color">Color.</param>
	public static void DrawMarker(Vector3 pos, Color color)
	{
		RenderSprite("debug_marker", pos, color);
	}

	/// <summary>
	/// Draws a circle out of debug markers at the specified position in the specified color with the specified subdivisions.
	/// </summary>
	/// <param name="position">Position.</param>
	/// <param name="radius">Radius.</param>
	/// <param name="color">Color.</param>
	/// <param name="subdivisions">Subdivisions.</param>
	public static void DrawCircle(Vector3 position, float radius, Color color, int subdivisions = 20)
	{
		for (int i = 0; i < subdivisions; ++i)
		{
			float f = (float)i * (Mathf.PI * 2.0f / (float)subdivisions);
			DrawMarker(new Vector3(position.x + Mathf.Cos(f) * radius,
				position.y + Mathf.Sin(f) * radius,
				position.z), color);
		}
	}

	private static void RenderSprite(string spriteId, Vector3 pos, Color color)
	{
		UIControl_DrawCall drawCall = GetDrawCall();
		UISprite sprite = drawCall.atlas.FindSprite(spriteId);

		UIControl_Sprite control = UISystem.CreateControl<UIControl_Sprite>("spriteTemplate");
		control.MakeInfoUnique();
		control.info.spriteId = spriteId;
		control.info.size = "" + sprite.originalWidth + "," + sprite.originalHeight;
		control.info.SetColor(color);

		Vector2 offset = Map.MapToUI(pos);
		offset.x -= sprite.originalWidth / 2;
		offset.y -= sprite.originalHeight / 2;
		control.info.offset = "" + offset.x + "," + offset.y;


		drawCall.Add(control);
	}

	/// <summary>
	/// Draws a tile at every grid position in the level, showing the navigation graph.
	/// </summary>
	/// <param name="world">Game state.</param>
	public static void DebugNavigationGrid(DEGameState world)
	{
		DEObject_Structure[] navGrid = world.navigationGrid;
		for (int i = 0; i < navGrid.Length; i++)
		{
			if (navGrid[i] != null)
			{
				Color tintColor = new Color(0.0f, 1.0f, 0.0f, 0.3f);

				if (navGrid[i].isNavigable)
				{
					tintColor = new Color(1.0f, 1.0f, 0.0f, 0.3f);
				}

				if (navGrid[i] is DEObject_Connection)
				{
					tintColor = new Color(0.0f, 1.0f, 1.0f, 0.3f);
				}

				DebugRender.DrawTile(new Vector2(((float)(i % Map.mapWidth)) + 0.5f, ((float)(i / Map.mapWidth)) + 0.5f), tintColor);
			}
		}
	}

	/// <summary>
	/// Draws the flocking points of the specified unit.  The flocking points are what the unit will try to spread around the object it is targeting.
	/// </summary>
	/// <param name="owner">Owner.</param>
	protected static void DrawFlockingPoints(DEObject_Unit owner)
	{
		if (owner.targetObject == null)
		{
			return;
		}

		Vector2 pos = owner.position2D;
		int pointsCount = 6;

		int i = pointsCount;
		do
		{
			Vector2 p = owner.targetObject.shape.FlockingPoint(pos, pointsCount, owner.world.flockingPointCounter++);
			--i;
			DebugRender.DrawMarker(p, Color.red);
		} while (i > 0);
	}
}
