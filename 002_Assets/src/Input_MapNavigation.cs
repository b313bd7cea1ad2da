/*
 * Turns touch and mouse input into map zoom and panning each frame, with momentum and a soft zoom
 * ceiling. Update picks the mobile or editor readers by platform and filters the pan through the
 * scroll pane's tolerance. It then applies zoom and pans by either the live delta or a decaying
 * momentum vector, before UpdateZoomReturn eases and clamps zoom. The readers keep previous
 * positions and touch counts in static fields, so each must run exactly once per frame to give
 * correct deltas.
 */
using UnityEngine;

public static class Input_MapNavigation
{
  public static bool enabled = true;

  static Vector2 lastTranslation = Vector2.zero;

  static int prevTouchCount;

  static Vector3 previousMousePos;

  static Vector2 lastTouchPos;

  static bool wasDown;

  static int initialScreenWidth = -1;
  static int initialScreenHeight = -1;

  static Vector2 tolerance_Cumulative = Vector2.zero;
  static bool tolerance_ExceededTotal = false;

  static void UpdateChangedDimension()
  {
    // The first call records the screen size as a baseline that is never updated, so after any
    // resize the zoom is reassigned on every frame.
    if (initialScreenWidth == -1)
    {
      initialScreenWidth = Screen.width;
      initialScreenHeight = Screen.height;
    }
    if (initialScreenWidth != Screen.width || initialScreenHeight != Screen.height)
    {
      // The self-assignment only runs the Map.zoom setter again.
      Map.zoom = Map.zoom;
    }
  }

  public static void Update()
  {
    UpdateChangedDimension();
    if (!enabled || !UIGroupState.allowUserMapControl)
    {
      return;
    }
    float zoomChange = 0f;
    Vector2 tt = Vector2.zero;
    if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WP8Player)
    {
      zoomChange = GetZoomChange_Mobile();
      tt = GetPositionChange_Mobile();
    }
    else if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
    {
      zoomChange = GetZoomChange_Editor();
      tt = GetPositionChange_Editor();
    }
    else
    {
      Debug.LogError("Unsupported platform.");
    }
    tt = ComputeTranslationWithTolerance(tt);
    if (Mathf.Abs(zoomChange) > 0.001f)
    {
      Map.zoom += zoomChange;
    }
    // Momentum keeps whichever vector is longer, so a fast flick isn't replaced by a slower last
    // frame.
    if (lastTranslation.sqrMagnitude < tt.sqrMagnitude)
    {
      lastTranslation = tt;
    }
    if (lastTranslation.sqrMagnitude > 0.001f)
    {
      if (Input.GetMouseButton(0))
      {
        Map.Translate(tt);
      }
      else
      {
        // With no button held the map coasts: lastTranslation shrinks by 0.88 each frame, for
        // example 10 to 8.8 to 7.74. Panning stops once its squared length is 0.001 or less.
        Map.Translate(lastTranslation);
      }
    }
    lastTranslation *= 0.88f;

    UpdateZoomReturn();
  }
  static Vector2 ComputeTranslationWithTolerance(Vector2 delta)
  {
    return Priralin.UIControl_ScrollPane.ComputeTranslationWithTolerance(delta, ref tolerance_Cumulative, ref tolerance_ExceededTotal);
  }
  public static void UpdateZoomReturn()
  {
    if (Input.touchCount < 2)
    {
      if (!(Input.GetMouseButton(0) && Input.GetMouseButton(1)))
      {
        if (Map.zoom > Map.maxZoom * 0.95f)
        {
          // This equals zoom times 0.9975, so zoom eases down while no pinch is active. With
          // maxZoom 2 and zoom 2 the next frame gives 1.995, and the easing continues until zoom
          // falls to 1.9.
          Map.zoom = Map.zoom * 0.95f + (Map.zoom * 0.05f) * 0.95f;
        }
      }
    }
    if (Map.zoom < Map.minZoom)
    {
      Map.zoom = Map.minZoom;
    }
  }

  static int prevTouchCountZoom = 0;
  static Vector2 prevPos0 = Vector2.zero;
  static Vector2 prevPos1 = Vector2.zero;
  static float GetZoomChange_Mobile()
  {
    // When the touch count changes, the baseline is reset and zero is returned, so adding or
    // lifting a finger causes no jump.
    if (prevTouchCountZoom != Input.touchCount)
    {
      prevTouchCountZoom = Input.touchCount;
      if (Input.touchCount == 2)
      {
        prevPos0 = Input.touches[0].position;
        prevPos1 = Input.touches[1].position;
      }
      return 0;
    }
    if (Input.touchCount == 2)
    {
      Vector2 currPos0 = Input.touches[0].position;
      Vector2 currPos1 = Input.touches[1].position;
      float curDist = (currPos0 - currPos1).magnitude;
      float prevDist = (prevPos0 - prevPos1).magnitude;
      float delta = curDist - prevDist;

      prevPos0 = Input.touches[0].position;
      prevPos1 = Input.touches[1].position;

      // Spreading two fingers from 300 to 370 pixels apart gives a zoom change of 0.1.
      return delta / 700;
    }
    return 0;
  }
  static Vector2 GetPositionChange_Mobile()
  {
    if (Input.touchCount >= 2)
    {
      prevTouchCount = Input.touchCount;
      Vector2 pp = Vector2.zero;
      for (int i = 0; i < Input.touches.Length; i++)
      {
        pp += Input.touches[i].deltaPosition;
      }
      pp *= 1f / Input.touchCount;
      // Averaging over all fingers makes a multi-finger drag pan like one finger; y is negated
      // here as in the other readers.
      pp.y = -pp.y;
      return pp;
    }
    if (Application.platform == RuntimePlatform.Android)
    {
      if (Input.touchCount == 1)
      {
        if (prevTouchCount == 1)
        {
          // On Android a single touch pans through the mouse path, but only from the second frame
          // of a one-finger touch.
          return GetPositionChange_Editor();
        }
        else
        {
          prevTouchCount = 1;
        }
      }
      prevTouchCount = Input.touchCount;
      // Resetting the mouse path's state makes the next one-finger touch start from a zero delta
      // instead of an old position.
      tLastTouchPos = Input.mousePosition;
      tWasDown = false;
      return Vector2.zero;
    }
    if (prevTouchCount != Input.touchCount)
    {
      prevTouchCount = Input.touchCount;
      // Returns zero on the frame the touch count changes; single-touch deltas are used only from
      // the next frame.
      return Vector2.zero;
    }
    else
    {
      if (Input.touchCount == 1)
      {
        Vector2 pp = Input.touches[0].deltaPosition;
        pp.y = -pp.y;
        return pp;
      }
    }
    return Vector2.zero;
  }

  static bool tWasDown;
  static Vector2 tLastTouchPos;

  static float GetZoomChange_Editor()
  {
    float zoomChange = 0f;
    bool down = Input.GetMouseButton(0) && Input.GetMouseButton(1);
    if (!wasDown && down)
    {
      lastTouchPos = Input.mousePosition;
    }
    if (down)
    {
      // Holding both buttons zooms by vertical drag: moving 150 pixels up gives +0.5.
      zoomChange = (Input.mousePosition.y - lastTouchPos.y) / 300;
      lastTouchPos = Input.mousePosition;
      wasDown = true;
    }
    else
    {
      wasDown = false;
    }

    float delta = Input.GetAxis("Mouse ScrollWheel");
    if (delta != 0)
    {
      Vector2 mousePos = Input.mousePosition;
      // The wheel zooms only while the cursor is inside the window, and its value replaces any
      // drag zoom from this frame.
      if (mousePos.x > 0 && mousePos.x < Screen.width && mousePos.y > 0 && mousePos.y < Screen.height)
      {
        zoomChange = delta * 0.5f;
      }
    }

    return zoomChange;
  }
  static Vector2 GetPositionChange_Editor()
  {
    Vector2 pp = Vector2.zero;
    // Only the left button without the right pans, so the two-button zoom gesture doesn't also
    // move the map.
    bool down = Input.GetMouseButton(0) && !Input.GetMouseButton(1);
    if (!tWasDown && down)
    {
      // Setting the last position on the press frame makes the first delta zero.
      tLastTouchPos = Input.mousePosition;
    }
    if (down)
    {
      Vector2 a = tLastTouchPos;
      Vector2 b = Input.mousePosition;
      Vector2 delta = b - a;
      delta.y = -delta.y;
      pp = delta;
      tLastTouchPos = Input.mousePosition;
      tWasDown = true;
    }
    else
    {
      tWasDown = false;
    }
    return pp;
  }
}
