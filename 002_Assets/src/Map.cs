using UnityEngine;
using Priralin;

/// <summary>
/// The town map: a square grid of mapWidth x mapWidth tiles, drawn as an isometric diamond, and the camera over it.
/// Map positions are in tiles, (0,0) the far corner of the diamond's left edge; UI positions are pixels inside mapRoot;
/// screen positions are pixels from the top left of the screen; touch positions are Unity's (from the bottom left).
/// The camera is mapRoot's position (scrolling) and its scale (zoom).
/// </summary>
public static class Map
{
	public const int mapWidth = 50;
	public const int tileWidthPixels = 64;
	public const int tileHeightPixels = 32;

	/// <summary>
	/// The ring of tiles round the map where nothing is built: the attackers come in from there.
	/// </summary>
	public const int edgeTiles = 2;

	public static float maxZoom = 2f;

	static UIControl_DrawCall _mapRoot;
	static UIControl_DrawCall _mapTiles;

	static float _zoom = 1f;
	static Vector2 offset = Vector2.zero;
	static float appliedZoom = -1f;
	static Vector2 appliedOffset = Vector2.zero;

	/// <summary>
	/// The draw call that holds everything drawn on the map. Null until the first town screen.
	/// </summary>
	public static UIControl_DrawCall mapRoot
	{
		get { return _mapRoot; }
	}

	/// <summary>
	/// The draw call of the ground tiles under the structures, first child of mapRoot.
	/// </summary>
	public static UIControl_DrawCall mapTiles
	{
		get { return _mapTiles; }
	}

	/// <summary>
	/// Creates the map's draw calls under the UI the first time, and centres the camera on the map.
	/// </summary>
	public static void Init()
	{
		if (_mapRoot == null)
		{
			_mapRoot = UISystem.CreateControl<UIControl_DrawCall>("mapRoot");
			_mapTiles = UISystem.CreateControl<UIControl_DrawCall>("mapTiles");
			Game.uiDrawCall.Add(_mapRoot, true, 0);
			_mapRoot.Add(_mapTiles, true, 0);
			appliedZoom = -1f;
		}
		_zoom = 1f;
		offset = screenCentre - MapToUI(new Vector2(mapWidth / 2f, mapWidth / 2f)) * _zoom;
		KeepMapWithinView();
	}

	#region Camera

	static Vector2 screenCentre
	{
		get { return new Vector2(Screen.width / 2f, Screen.height / 2f); }
	}

	/// <summary>
	/// The lowest zoom: the map's pixel area just covers the screen.
	/// </summary>
	public static float minZoom
	{
		get { return Mathf.Max((float)Screen.width / (mapWidth * tileWidthPixels), (float)Screen.height / (mapWidth * tileHeightPixels)); }
	}

	/// <summary>
	/// The scale of the map on screen. Setting it keeps the point at the centre of the screen where it is.
	/// </summary>
	public static float zoom
	{
		get { return _zoom; }
		set
		{
			Vector2 centre = (screenCentre - offset) / _zoom;
			_zoom = value;
			offset = screenCentre - centre * _zoom;
			KeepMapWithinView();
		}
	}

	/// <summary>
	/// Where the zoom is between minZoom (0) and maxZoom (1).
	/// </summary>
	public static float zoomPercentage
	{
		get { return Mathf.Clamp01((_zoom - minZoom) / (maxZoom - minZoom)); }
	}

	/// <summary>
	/// How many tiles fit across the screen at the current zoom.
	/// </summary>
	public static float zoomToTiles
	{
		get { return Screen.width / (tileWidthPixels * _zoom); }
	}

	/// <summary>
	/// Scrolls the map by a number of screen pixels.
	/// </summary>
	public static void Translate(Vector2 pixels)
	{
		offset += pixels;
		KeepMapWithinView();
	}

	/// <summary>
	/// The map position at the centre of the screen.
	/// </summary>
	public static Vector2 GetCameraWorldPos()
	{
		return ScreenToMap(screenCentre);
	}

	/// <summary>
	/// Keeps the screen inside the map's pixel area (centred on it when the map is smaller than the screen),
	/// and passes the camera on to mapRoot when it changed.
	/// </summary>
	public static void KeepMapWithinView()
	{
		offset.x = ClampOffset(offset.x, Screen.width, mapWidth * tileWidthPixels * _zoom);
		offset.y = ClampOffset(offset.y, Screen.height, mapWidth * tileHeightPixels * _zoom);

		if (_mapRoot != null && (appliedZoom != _zoom || appliedOffset != offset))
		{
			_mapRoot.position = offset;
			_mapRoot.GetGameObject().transform.localScale = new Vector3(_zoom, _zoom, 1f);
			appliedZoom = _zoom;
			appliedOffset = offset;
		}
	}

	static float ClampOffset(float value, float screenSize, float mapSize)
	{
		if (mapSize <= screenSize)
		{
			return (screenSize - mapSize) / 2f;
		}
		return Mathf.Clamp(value, screenSize - mapSize, 0f);
	}

	#endregion
	#region Conversions

	public static Vector2 MapToUI(Vector2 mapPos)
	{
		return new Vector2((mapPos.x + mapPos.y) * tileWidthPixels / 2f, (mapPos.y - mapPos.x + mapWidth) * tileHeightPixels / 2f);
	}

	/// <summary>
	/// As MapToUI(Vector2), raised by the height z (in tiles).
	/// </summary>
	public static Vector2 MapToUI(Vector3 mapPos)
	{
		Vector2 ui = MapToUI(new Vector2(mapPos.x, mapPos.y));
		ui.y -= mapPos.z * tileHeightPixels;
		return ui;
	}

	public static Vector2 UIToMap(Vector2 uiPos)
	{
		float sum = uiPos.x / (tileWidthPixels / 2f);
		float difference = uiPos.y / (tileHeightPixels / 2f) - mapWidth;
		return new Vector2((sum - difference) / 2f, (sum + difference) / 2f);
	}

	public static Vector2 ScreenToMap(Vector2 screenPos)
	{
		return UIToMap((screenPos - offset) / _zoom);
	}

	public static Vector2 TouchPosToMap(Vector2 touchPos)
	{
		return ScreenToMap(new Vector2(touchPos.x, Screen.height - touchPos.y));
	}

	public static int PositionToTileIndex(Vector2 pos)
	{
		return Mathf.FloorToInt(pos.y) * mapWidth + Mathf.FloorToInt(pos.x);
	}

	public static Vector2 TileIndexToCentre(int tileIndex)
	{
		return new Vector2(tileIndex % mapWidth + 0.5f, tileIndex / mapWidth + 0.5f);
	}

	#endregion
	#region Bounds

	public static bool IsWithinBounds(Vector2 pos)
	{
		return pos.x >= 0 && pos.y >= 0 && pos.x < mapWidth && pos.y < mapWidth;
	}

	public static bool IsWithinBounds(DEObject obj)
	{
		return IsWithinArea(obj.outerBounds, 0, mapWidth);
	}

	public static bool IsWithinBuildableBounds(DEObject obj)
	{
		return IsWithinArea(obj.outerBounds, edgeTiles, mapWidth - edgeTiles);
	}

	/// <summary>
	/// True on the ring of tiles round the map where nothing is built.
	/// </summary>
	public static bool IsOnMapEdge(Vector2 pos)
	{
		return IsWithinBounds(pos) && (pos.x < edgeTiles || pos.y < edgeTiles || pos.x >= mapWidth - edgeTiles || pos.y >= mapWidth - edgeTiles);
	}

	static bool IsWithinArea(FShape_Rect bounds, float min, float max)
	{
		return bounds.topLeft.x >= min && bounds.topLeft.y >= min && bounds.bottomRight.x <= max && bounds.bottomRight.y <= max;
	}

	#endregion
}
