using System;
using UnityEngine;

// Base of the screens that show a town on the map: the town, its UI groups, its render objects and the debug drawing.
public class GameScreen_Town : GameScreen
{
	// After the app was away this long, the town is loaded again from the server.
	const double reloadAfterSecondsAway = 300;

	public DEGameState world;
	public UIGroupManager uiGroupManager;

	protected bool collectBubbleInputConsumed;

	private DateTime lastUpdateTime = DateTime.MinValue;

	public override void OnActivate()
	{
		base.OnActivate();

		UIGroupState.Reset();
		uiGroupManager = new UIGroupManager();
		Map.Init();
		RenderObject_CollectBubble.Reset();
		DebugRender.Reset();
		lastUpdateTime = DateTime.Now;
	}

	public override void OnDeactivate()
	{
		if (uiGroupManager != null)
		{
			uiGroupManager.Shutdown();
			uiGroupManager = null;
		}

		if (world != null)
		{
			world.Shutdown();
			world = null;
		}

		RenderObject_CollectBubble.Reset();
		DebugRender.Reset();

		base.OnDeactivate();
	}

	public override void Update()
	{
		base.Update();

		lastUpdateTime = DateTime.Now;

		DebugRender.FrameStart();

		// the debug menu's DebugRender overlays that are on
		if (PlayerPrefs.GetInt("DebugRender.GridMarkers", 0) == 1)
		{
			DebugRender.DebugNavigationGrid(world);
		}
		bool structurePositions = PlayerPrefs.GetInt("DebugRender.StructurePositions", 0) == 1;
		bool unitPositions = PlayerPrefs.GetInt("DebugRender.UnitPositions", 0) == 1;
		bool ranges = PlayerPrefs.GetInt("DebugRender.Ranges", 0) == 1;
		for (int i = 0; (structurePositions || unitPositions || ranges) && i < world.ObjectCount(); i++)
		{
			DEObject o = world.GetObjectByIndex(i) as DEObject;
			if ((o is DEObject_Structure && structurePositions) || (o is DEObject_Unit && unitPositions))
			{
				DebugRender.DrawMarker(o.position3D);
			}
			if (o is DEObject_RangeDefenseStructure && ranges)
			{
				DebugRender.DrawCircle(o.position3D, o.spreadsheet.attackRange, Color.red);
			}
		}
		if (PlayerPrefs.GetInt("DebugRender.Touches", 0) == 1)
		{
			foreach (Touch touch in Input.touches)
			{
				DebugRender.DrawMarker(Map.TouchPosToMap(touch.position));
			}
			if (Input.touchCount == 0 && Input.GetMouseButton(0))
			{
				DebugRender.DrawMarker(Map.TouchPosToMap(Input.mousePosition));
			}
		}

		collectBubbleInputConsumed = RenderObject_CollectBubble.ProcessInput();

		uiGroupManager.Update();

		RenderObjectManager.Update();
	}

	public override void OnApplicationPause(bool start)
	{
		base.OnApplicationPause(start);

		if (!start)
		{
			GameRegainedFocusDoReloadIfNecessary();
		}
	}

	public override void AtlasChanged(string atlasPath)
	{
		base.AtlasChanged(atlasPath);

		RenderObjectManager.RecreateAll();
	}

	// When the app comes back after a long time away, the session and the town are stale: boot again,
	// which reconnects and goes back to the home town.
	protected void GameRegainedFocusDoReloadIfNecessary()
	{
		if (DateTime.Now.Subtract(lastUpdateTime).TotalSeconds > reloadAfterSecondsAway && !Game.offlineMode)
		{
			GameScreen_Boot.GoTo();
		}
	}
}
