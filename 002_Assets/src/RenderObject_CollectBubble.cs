using UnityEngine;
using Priralin;
using System.Collections.Generic;

/// <summary>
/// Render object that displays a collect bubble that has a timer, for e.g. extracting currency from an extractor.
/// </summary>
public abstract class RenderObject_CollectBubble : RenderObject
{
	private static bool waitForNoTouches = false;

	/// <summary>
	/// The offset which the bubble tries to maintain, specified in tiles.
	/// </summary>
	private Vector2 bubbleOffsetTiles = DE.isGC ? new Vector2(2.7f, -2.7f) : new Vector2(1.5f, -1.5f);

	/// <summary>
	/// The size of the touch "detector" for the bubble.
	/// </summary>
	private float bubbleSizeTiles { get { return DE.isGC ? 3.0f : 1.5f; } }


	/// <summary>
	/// The draw call that has been drawn, if any - typically is not drawn if the timer is still running.
	/// </summary>
	private UIControl_DrawCall drawCall;

	/// <summary>
	/// Timer before our chance to display anything.  
	/// On GC, starts with a random value between 0 and 3 secs to get the bubbles out of sync.
	/// </summary>
	private float randomTimer = DE.isGC ? Random.value * 3.0f : 0;

	private float showTimer = 0.0f;

	/// <summary>
	/// Returns <c>true</c> if this instance should display.
	/// </summary>
	/// <returns><c>true</c> if this instance should display; otherwise, <c>false</c>.</returns>
	protected abstract bool ShouldDisplay();

	/// <summary>
	/// Does whatever is supposed to happen when the bubble is collected by the user.
	/// </summary>
	protected abstract void DoCollect();

	/// <summary>
	/// Returns the spriteId to show as the logo.
	/// </summary>
	/// <returns>The sprite identifier.</returns>
	protected abstract string GetSpriteId();

	/// <summary>
	/// A list of all of the active bubbles being displayed.
	/// </summary>
	public static List<RenderObject_CollectBubble> activeBubbles = null;

	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_CollectBubble"/> class.
	/// </summary>
	/// <param name="obj">Object.</param>
	public RenderObject_CollectBubble(DEObject_Structure obj) : base(obj)
	{
	}

	/// <Docs>Update is called every frame.</Docs>
	public override void Update()
	{
		base.Update();

		bool shouldDisplay = ShouldDisplay();

		if (showTimer > 0)
		{
			// forcibly disable until showTimer finishes
			shouldDisplay = false;
			showTimer -= Time.deltaTime;
		}

		if (shouldDisplay)
		{
			randomTimer -= Time.deltaTime;
		}

		if (shouldDisplay && drawCall == null && randomTimer < 0)
		{
			CreateDrawCall();
		}
		else if (!shouldDisplay && drawCall != null)
		{
			DestroyDrawCall();
		}
	}

	private void UpdateDrawCallPosition()
	{
		if (drawCall == null)
		{
			return;
		}

		drawCall.MakeInfoUnique();
		drawCall.info.size = "" + (Map.tileWidthPixels * bubbleSizeTiles) + "," + (Map.tileWidthPixels * bubbleSizeTiles);

		Vector2 uiPos = Map.MapToUI(deObject.position2D + bubbleOffsetTiles);
		drawCall.info.offset = "" + uiPos.x + ", " + uiPos.y;
		drawCall.position = uiPos;
	}

	private void CreateDrawCall()
	{
		if (drawCall != null)
		{
			return;
		}

		drawCall = UISystem.CreateControl<UIControl_DrawCall>("extractorPopUpDrawCall");

		if (!DE.isGC)
		{
			drawCall.FindControl<UIControl_Sprite>("background", true).MakeInfoUnique().spriteId = "collect_popup";
		}
		
		drawCall.FindControl<UIControl_Sprite>("logo", true).MakeInfoUnique().spriteId = GetSpriteId();

		drawCall.info.zOffset = -51;

		UpdateDrawCallPosition();

		Map.mapRoot.Add(drawCall);

		AddActiveBubble(this);
	}

	private void DestroyDrawCall()
	{
		if (drawCall != null)
		{
			drawCall.AddHandler<UIHandler_FadeOutSubtreeAndDie>();

			drawCall = null;
		}

		RemoveActiveBubble(this);
	}

	/// <summary>
	/// Repostition this instance.
	/// </summary>
	public override void Reposition()
	{
		base.Reposition();
		UpdateDrawCallPosition();
	}

	/// <Docs>Shuts down this render object.</Docs>
	public override void Shutdown()
	{
		base.Shutdown();
		DestroyDrawCall();
	}

	/// <summary>
	/// Adds the specified active bubble.
	/// </summary>
	/// <param name="b">The bubble to add.</param>
	public static void AddActiveBubble(RenderObject_CollectBubble b)
	{
		if (b == null)
		{
			DEDebug.LogError("b is null.");
			return;
		}

		if (activeBubbles == null)
		{
			activeBubbles = new List<RenderObject_CollectBubble>();
		}

		// add the specified bubble to the active bubble list if it isn't in it already
		if (!activeBubbles.Contains(b))
		{
			activeBubbles.Add(b);
		}
	}


	/// <summary>
	/// Removes the specified active bubble.
	/// </summary>
	/// <param name="b">The bubble to remove.</param>
	public static void RemoveActiveBubble(RenderObject_CollectBubble b)
	{
		if (b == null)
		{
			DEDebug.LogError("b is null.");
			return;
		}

		if (activeBubbles == null)
		{
			return;
		}

		activeBubbles.Remove(b);
	}

	/// <summary>
	/// Collects any bubbles, if the mouse position interects with the bubble location.
	/// </summary>
	/// <returns> is true if a bubble was collected. </returns>
	public static bool CollectBubbles()
	{
		bool successful = false;
		for (int i = 0; activeBubbles != null && i < activeBubbles.Count; ++i)
		{
			if (activeBubbles[i].ProcessCollectionFromMousePosition())
			{
				successful = true;
			}
		}

		return successful;
	}

	/// <summary>
	/// Processes the input.
	/// Returns true if there's still something to process.
	/// For example, if a bubble was collected, it needs to wait until mouse 0 is let go.
	/// </summary>
	/// <returns> true if input is still being consumed, false if not. </returns>
	public static bool ProcessInput()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (CollectBubbles())
			{
				waitForNoTouches = true;
				return true;
			}
		}
		else if (waitForNoTouches)
		{
			if (!Input.GetMouseButton(0) &&
				!Input.GetMouseButton(1) && 
				Input.touchCount == 0)
			{
				waitForNoTouches = false;
			}
		}

		return waitForNoTouches;
	}

	/// <summary>
	/// Resets this instance. Call this in RenderObjectManager.Reset so we can start fresh for a new scene.
	/// </summary>
	public static void Reset()
	{
		activeBubbles = null;
		waitForNoTouches = false;
	}

	/// <summary>
	/// Collects if this bubble intersects with the mouse position.
	/// </summary>
	/// <returns>is true if there was a collection made.</returns>
	private bool ProcessCollectionFromMousePosition()
	{
		if (drawCall == null)
		{
			DEDebug.LogError("drawCall is null - this item shouldn't be in the active list!");
		}

		Vector2 mp = (Vector2)Input.mousePosition;
		mp = Map.TouchPosToMap(mp);

		Vector2 bpos = deObject.position2D + bubbleOffsetTiles;
		Vector2 diff = bpos - mp;

		if (diff.sqrMagnitude <= bubbleSizeTiles * bubbleSizeTiles)
		{
			DoCollect();
			showTimer = 10;
			return true;
		}

		return false;
	}
}
