/*
 * Lets the player select structures on the town map, drag them to new tiles and place new ones,
 * through a three-state machine that Update advances once per frame. A short tap picks the
 * structure on the tapped tile, and pressing and dragging on the selection switches to Moving.
 * Releasing away from the selection commits the result: a move request per structure, or a create
 * request in build mode. Each request goes through the function given to Init, and a false result
 * rolls the change back. The selection, its start positions and the accumulated drag offset live
 * in shared static fields, matched by list index. Update returns false when it is inactive or has
 * used the pointer to select or drag, and true otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Input_StructureMovement
{
  static DEGameState world;

  public delegate bool SendMessageFunc(DEObjectData message);

  static Vector3 startMousePosition;

  static Vector2 startMouseWorldPosition;

  /// <summary>
  /// Start positions are matched to the selection by index. The drag code reads entry k for
  /// structure k, so this list must have an entry for every selected structure.
  /// </summary>
  static List<Vector2> startStructurePositions = new List<Vector2>();

  /// <summary>
  /// Holds the drag distance from earlier presses in the same Moving session. A structure's target
  /// is its start position plus this offset plus the current drag.
  /// </summary>
  static Vector2 cumulativeOffset;

  static float selectedTimer = 0f;

  static SendMessageFunc sendMessageFunc = null;

  public enum State
  {
    Unselected,
    Selected,
    Moving,
  };
  static State state = State.Unselected;

  static float scrollingTime = 0f;

  static List<DEObject_Structure> _selectedStructures = new List<DEObject_Structure>();
  /// <summary>
  /// Set from outside and applied at the start of the next Update, which then returns without
  /// handling any other input that frame.
  /// </summary>
  static bool deferredUnselect = false;

  static bool _buildSelectedStructure = false;
  public static bool buildSelectedStructure
  {
    get
    {
      return _buildSelectedStructure;
    }
  }

  static string lastBuiltObjectTypeId = null;

  /// <summary>
  /// One shared empty list is returned by both getters, so callers must not add to it.
  /// </summary>
  static List<DEObject_Structure> _emptyList = new List<DEObject_Structure>();

  public static void ForceState(State s)
  {
    state = s;
  }

  public static List<DEObject_Structure> GetSelectedStructures()
  {
    if (state == State.Selected)
    {
      // Returns the live selection list, so it reflects later changes.
      return _selectedStructures;
    }
    return _emptyList;
  }

  public static List<DEObject_Structure> GetMovingStructures()
  {
    if (_selectedStructures.Count > 0 && state == State.Moving)
    {
      return _selectedStructures;
    }
    return _emptyList;
  }

  public static void UnselectDeferred()
  {
    deferredUnselect = true;
  }

  public static void Init(DEGameState world, SendMessageFunc sendMessageFunc)
  {
    // Shutdown runs first so any selection left from a previous world is cleared.
    Shutdown();
    Input_StructureMovement.world = world;
    Input_StructureMovement.sendMessageFunc = sendMessageFunc;
  }

  public static void Shutdown()
  {
    SelectStructure(null);
    world = null;
    startMousePosition = Vector3.zero;
    startMouseWorldPosition = Vector2.zero;
    startStructurePositions.Clear();
    state = State.Unselected;
    selectedTimer = 0f;
    sendMessageFunc = null;
  }

  public static bool canMoveCamera = false;
  public static Vector3 moveCameraInitial = Vector3.zero;

  public static void SelectStructure(DEObject_Structure s, bool buildStructure = false)
  {
    _buildSelectedStructure = buildStructure;
    canMoveCamera = false;
    // The previous selection loses its arrows, highlight and tint, and each draw call repositions
    // its game object before the list is cleared.
    if (_selectedStructures.Count > 0)
    {
      for (int i = 0; i < _selectedStructures.Count; i++)
      {
        var rObj = _selectedStructures[i].renderObject;
        if (rObj != null)
        {
          rObj.EnableArrows(false);
          rObj.SetSelected(false);
          rObj.ApplyTintColor(Color.white);
          var dc = rObj.GetDrawCall();
          if (dc != null)
          {
            dc.ForceUpdateGameObjectPosition();
          }
        }
      }

      _selectedStructures.Clear();
    }
    if (s != null)
    {
      // The list was just cleared, so exactly one structure is selected afterwards.
      _selectedStructures.Insert(0, s);
      selectedTimer = 0f;
      if (s.renderObject != null)
      {
        string k = "ui_structure_selected_" + s.objectTypeId;
        // A type-specific selection sound is used when one exists; otherwise the generic sound
        // plays.
        if (AudioManager.FindInfo(k) != null)
        {
          AudioManager.Play(k);
        }
        else
        {
          AudioManager.Play("ui_structure_selected");
        }

        s.renderObject.EnableArrows(true);
        s.renderObject.SetSelected(true);


        var dc = s.renderObject.GetDrawCall();
        if (dc != null)
        {
          dc.AddHandler(new UIHandler_QuickScale());
        }
      }
      if (_buildSelectedStructure)
      {
        // Build mode goes straight to Moving with no offset. Otherwise the caller is responsible
        // for setting Selected.
        state = State.Moving;
        cumulativeOffset = Vector2.zero;
      }
      startStructurePositions.Clear();
      // Only the first start position is recorded here; Update_Selected_StartMoving refills the
      // list for every selected structure before a drag.
      startStructurePositions.Add(_selectedStructures[0].position2D);
    }

    // Selecting null always ends in Unselected.
    if (_selectedStructures.Count == 0)
    {
      state = State.Unselected;
    }
  }

  public static void SelectMany(List<DEObject_Structure> list)
  {
    SelectStructure(null);
    canMoveCamera = false;

    if (list.Count > 0)
    {
      for (int i = 0; i < list.Count; i++)
      {
        var s = list[i];

        _selectedStructures.Add(s);
        selectedTimer = 0f;
        if (s.renderObject != null)
        {
          AudioManager.Play("ui_structure_selected");
          // Only the first structure shows arrows, although all of them are highlighted.
          if (i == 0)
          {
            s.renderObject.EnableArrows(true);
          }
          s.renderObject.SetSelected(true);

          var dc = s.renderObject.GetDrawCall();
          if (dc != null)
          {
            dc.AddHandler(new UIHandler_QuickScale());
          }
        }
      }
      // Start positions for the whole group are recorded later, when a drag begins.
      state = State.Selected;
    }
    else
    {
      state = State.Unselected;
    }
  }

  public static bool Update()
  {
    if (world == null || !UIGroupState.allowUserMapControl)
    {
      return false;
    }
    if (deferredUnselect)
    {
      SelectStructure(null);
      deferredUnselect = false;
      return true;
    }
    switch (state)
    {
      case State.Unselected:
        // A tap on a structure moves to Selected; a tap on empty ground stays Unselected.
        if (Update_SelectStructure())
        {
          state = State.Selected;
          return false;
        }
        else
        {
          canMoveCamera = false;
        }
        break;
      case State.Selected:
        Update_Selected_TintColor();
        // Tapping another structure reselects. A drag can start only when a send function has been
        // set.
        if (Update_SelectStructure())
        {
          return false;
        }
        else if (sendMessageFunc != null && Update_Selected_StartMoving())
        {
          state = State.Moving;
          return false;
        }
        else
        {
          canMoveCamera = false;
        }
        break;
      case State.Moving:
        // A press outside the selection pans the camera instead of dragging. On release, a pan
        // longer than 50 pixels keeps Moving, while a shorter tap falls through so the release can
        // commit the placement.
        if (canMoveCamera)
        {
          if (!Input.GetMouseButton(0))
          {
            canMoveCamera = false;
            if ((Input.mousePosition - moveCameraInitial).sqrMagnitude > 50 * 50)
            {
              return true;
            }
          }
          else
          {
            return true;
          }
        }

        Update_Moving_TintColor();
       // Releasing away from the selection commits and ends in Unselected; this check is skipped
       // while UIHandler_AnyInteraction.check is set.
       if (!UIHandler_AnyInteraction.check && Update_Moving_StopMoving())
        {
          state = State.Unselected;
        }
        else
        {
          Update_Moving_ScrollCamera();
          if (Update_Moving_CheckIfCanMoveCamera())
          {
            return true;
          }

          if (Input.GetMouseButtonDown(0))
          {
            // Each new press takes a fresh drag baseline in world coordinates.
            startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
          }
          if (Input.GetMouseButton(0))
          {
            Vector2 a = Map.TouchPosToMap(Input.mousePosition) - startMouseWorldPosition;
            Vector2 p0 = _selectedStructures[0].position2D;
            for (int k = 0; k < _selectedStructures.Count; k++)
            {
              _selectedStructures[k].UpdateNavigationGrid(false);
              // For example, start (10,4), earlier drags (2,0) and the current drag (1,1) give
              // (13,5) before AlignToGrid snaps it.
              _selectedStructures[k].SetPosition(startStructurePositions[k] + a + cumulativeOffset);
              _selectedStructures[k].AlignToGrid();
            }
            // The move sound plays only when the lead structure actually ended up somewhere else.
            if (p0 != _selectedStructures[0].position2D)
            {
              AudioManager.Play("ui_structure_move");
            }

            for (int i = 0; i < _selectedStructures.Count; i++)
            {
              _selectedStructures[i].renderObject.Reposition();
            }
            return false;
          }
          else if (Input.GetMouseButtonUp(0))
          {
            // Releasing on the selection keeps Moving and folds this drag into cumulativeOffset,
            // so the next press continues from the current position.
            cumulativeOffset += Map.TouchPosToMap(Input.mousePosition) - startMouseWorldPosition;
          }
        }
        break;
      default:
        return true;
    }
    return true;
  }

  static bool Update_SelectStructure()
  {
    if (Input.GetMouseButtonDown(0))
    {
      startMousePosition = Input.mousePosition;
    }
    if (Input.GetMouseButtonUp(0))
    {
      // Less than 25 pixels of movement between press and release counts as a tap.
      if ((Input.mousePosition - startMousePosition).sqrMagnitude < 25 * 25)
      {
        Vector2 p = Map.TouchPosToMap(Input.mousePosition);
        p.x = Mathf.Floor(p.x) + 0.5f;
        // Snaps to the tile centre: (3.7, 5.2) becomes (3.5, 5.5).
        p.y = Mathf.Floor(p.y) + 0.5f;

        var q = world.GetObjectsAtPosition<DEObject_Structure>(p);
        DEObject_Structure selectedStructure = q != null && q.Count > 0 ? q[0] : null;

        for (var i = 0; q != null && i < q.Count; ++i)
        {
          if (q[i] != null)
          {
            // If the first hit is a connection, the first non-connection structure on that tile is
            // chosen instead.
            if (selectedStructure is DEObject_Connection && !(q[i] is DEObject_Connection))
            {
              selectedStructure = q[i];
            }
          }
        }

        SelectStructure(selectedStructure);
        if (_selectedStructures.Count > 0)
        {
          return true;
        }
        else
        {
          // A tap on an empty tile clears the selection.
          state = State.Unselected;
          return false;
        }
      }
    }
    return false;
  }

  static bool Update_Selected_TintColor()
  {
    if (_selectedStructures.Count > 0)
    {
      selectedTimer += Time.deltaTime;
      float p = selectedTimer % 1f;
      // Triangle wave with a one-second period: brightness 0.7 at p 0, 1.0 at p 0.5, and back to
      // 0.7 at p 1.
      float ud = 0.7f + ((1f - Mathf.Abs(p - 0.5f) / 0.5f) * 0.3f);
      for (int i = 0; i < _selectedStructures.Count; ++i)
      {
        _selectedStructures[i].renderObject.ApplyTintColor(new Color(ud, ud, ud, 1));
      }
    }
    return true;
  }

  static int startedMovingState = 0;
  static Vector3 Update_Selected_StartMoving_startMousePos = Vector3.zero;
  static bool Update_Selected_StartMoving()
  {
    if (_selectedStructures.Count > 0)
    {
      // Structures whose spreadsheet forbids repositioning can never be dragged.
      if (_selectedStructures[0].spreadsheet != null && !_selectedStructures[0].spreadsheet.allowRepositioning)
      {
        return false;
      }
    }
    // startedMovingState counts frames since the press. A drag can start only from the third
    // frame, that is the press frame plus two held frames, and any release resets the count.
    if (startedMovingState == 0)
    {
      if (Input.GetMouseButtonDown(0))
      {
        startedMovingState++;
        Update_Selected_StartMoving_startMousePos = Input.mousePosition;
      }
      return false;
    }
    else
    {
      if (Input.GetMouseButton(0))
      {
        startedMovingState++;
      }
      else
      {
        startedMovingState = 0;
      }
    }
    if (startedMovingState < 3)
    {
      return false;
    }
    if (Input.GetMouseButton(0))
    {
      if (_selectedStructures.Count > 0)
      {
        // The pointer must also be at least 10 pixels from the press point, so small jitter
        // doesn't start a drag.
        if ((Update_Selected_StartMoving_startMousePos - Input.mousePosition).sqrMagnitude < 10 * 10)
        {
          return false;
        }
        Vector2 p = Map.TouchPosToMap(Input.mousePosition);
        // Pads the list so that a group chosen by SelectMany has an entry per structure.
        while (startStructurePositions.Count < _selectedStructures.Count)
        {
          startStructurePositions.Add(Vector2.zero);
        }
        bool changesSelected = false;
        for (int k = 0; k < _selectedStructures.Count; k++)
        {
          startStructurePositions[k] = _selectedStructures[k].position2D;
          // The drag starts only if a 1.2 by 1.2 area at the pointer overlaps some selected
          // structure. Start positions are recorded for every structure either way.
          if (_selectedStructures[k].outerBounds.Collide(new FShape_Rect(p, Vector2.one * 1.2f)))
          {
            cumulativeOffset = Vector2.zero;
            startMouseWorldPosition = Map.TouchPosToMap(Input.mousePosition);
            changesSelected = true;
          }
        }
        return changesSelected;
      }
    }
    startedMovingState = 0;
    return false;
  }

  static void Update_Moving_ScrollCamera()
  {
    if (Input.GetMouseButton(0))
    {
      Vector2 m = Input.mousePosition;

      Vector2 pp = Vector2.zero;
      float f = 0.15f;
      float speed = 100;
      // The view scrolls while the pointer is within 15% of a border, for example below 150 or
      // above 850 on a 1000-pixel-wide screen.
      if (m.x < Screen.width * f)
      {
        pp.x = speed;
      }
      else if (m.x > Screen.width - Screen.width * f)
      {
        pp.x = -speed;
      }
      if (m.y < Screen.height * f)
      {
        pp.y = -speed;
      }
      else if (m.y > Screen.height - Screen.height * f)
      {
        pp.y = speed;
      }

      if (pp.sqrMagnitude > 0.01f)
      {
        // Vertical speed is scaled by the ratio of tile height to tile width.
        pp.y *= 1f * Map.tileHeightPixels / Map.tileWidthPixels;
        scrollingTime += Time.deltaTime;
        // Speed ramps with time spent in the edge zone: factor 1 after 0.2 seconds, capped at 4
        // from 0.8 seconds. Leaving the zone resets the ramp.
        pp *= Mathf.Min(scrollingTime * 5, 4);
        Map.Translate(pp * Time.deltaTime);
      }
      else
      {
        scrollingTime = 0f;
      }
    }
  }

  static bool Update_Moving_CheckIfCanMoveCamera()
  {
    if (_selectedStructures.Count > 0 && Input.GetMouseButtonDown(0))
    {
      Vector2 p = Map.TouchPosToMap(Input.mousePosition);
      for (int k = 0; k < _selectedStructures.Count; k++)
        if (_selectedStructures[k].outerBounds.Collide(new FShape_Rect(p, Vector2.one * 1f)))
        {
          return false;
        }
      canMoveCamera = true;
      moveCameraInitial = Input.mousePosition;
      return true;
    }
    return false;
  }

  public static void CommitBuild(bool allowBuildNextObject)
  {
    for (int i = 0; i < _selectedStructures.Count; ++i)
    {
      DEObjectData data = new DEObjectData();
      data.SetString("id", "create");
      data.SetString("objectTypeId", _selectedStructures[i].objectTypeId);
      data.SetVector2("pos", _selectedStructures[i].position2D);

      bool allowBuildMultiple = false;

      Vector2 oldPos = _selectedStructures[i].position2D;

      // Requires the send function supplied through Init.
      if (sendMessageFunc.Invoke(data))
      {
        AudioManager.Play("ui_structure_build");
        lastBuiltObjectTypeId = _selectedStructures[i].objectTypeId;

        // A fresh instance of the same type is created only to read allowBuildMultiple.
        var stru = DEObjectFactory.Create<DEObject_Structure>(_selectedStructures[i].objectTypeId);
        allowBuildMultiple = stru.allowBuildMultiple;
      }
      else
      {
        AudioManager.Play("ui_structure_cannot_place");
      }

      _selectedStructures[i].Shutdown();
      // The preview is shut down and deselected whether or not the create succeeded.
      SelectStructure(null);

      if (allowBuildNextObject && allowBuildMultiple)
      {
        // When the type allows several, another build is chained next to the one just placed.
        BuildNextObject(oldPos);
      }
    }
  }

  public static void BuildNextObject(Vector2 lastWallPosition)
  {
    // Shifts the last two positions to get a direction: previous (4,7) and last (5,7) give the
    // next tile (6,7). With no change in x, y grows if it increased and shrinks otherwise,
    // including when both positions are equal.
    wallPosition0 = wallPosition1;
    wallPosition1 = lastWallPosition;
    var b = lastWallPosition;
    if (wallPosition0.x < wallPosition1.x)
    {
      b.x += 1;
    }
    else if (wallPosition0.x > wallPosition1.x)
    {
      b.x -= 1;
    }
    else if (wallPosition0.y < wallPosition1.y)
    {
      b.y += 1;
    }
    else
    {
      b.y -= 1;
    }

    BuildStructureAtPosition(lastBuiltObjectTypeId, b);
  }
  static Vector2 wallPosition0 = Vector2.zero;
  static Vector2 wallPosition1 = Vector2.zero;

  public static void CancelBuild()
  {
    if (buildSelectedStructure && _selectedStructures.Count > 0)
    {
      for (int i = 0; i < _selectedStructures.Count; i++)
      {
        _selectedStructures[i].Shutdown();
      }
      SelectStructure(null);
    }
  }

  public static void CancelMoving()
  {
    // Acts only in Moving, and restores each structure that has a recorded start position.
    if (GetMovingStructures().Count > 0)
    {
      for (int i = 0; i < _selectedStructures.Count; i++)
      {
        if (startStructurePositions.Count > i)
        {
          _selectedStructures[i].SetPosition(startStructurePositions[i]);
          _selectedStructures[i].renderObject.Reposition();
        }
      }
      SelectStructure(null);
    }
  }

  public static void CancelStructureActions()
  {
    CancelBuild();
    CancelMoving();
  }

  static bool Update_Moving_StopMoving()
  {
    if (Input.GetMouseButtonUp(0))
    {
      Vector2 p = Map.TouchPosToMap(Input.mousePosition);
      bool touched = false;
      for (int k = 0; k < _selectedStructures.Count; k++)
      {
        // A release inside a 1 by 1 area that overlaps the selection keeps Moving.
        if (_selectedStructures[k].outerBounds.Collide(new FShape_Rect(p, Vector2.one)))
        {
          touched = true;
          break;
        }
      }

      if (!touched)
      {
        if (_buildSelectedStructure)
        {
          CommitBuild(false);
          return true;
        }
        else
        {
          for (int j = 0; j < _selectedStructures.Count; ++j)
          {
            DEObjectData data = new DEObjectData();
            data.SetString("id", "moveStructure");
            data.SetInt("objectId", _selectedStructures[j].id);
            data.SetVector2("position", _selectedStructures[j].position2D);


            if (!sendMessageFunc.Invoke(data))
            {
              // When a move is refused, the structure snaps back to its start position and the
              // cannot-place sound plays.
              _selectedStructures[j].SetPosition(startStructurePositions[j]);
              _selectedStructures[j].renderObject.Reposition();
              AudioManager.Play("ui_structure_cannot_place");
            }
            else
            {
              string effectName = "Effects/PlaceBuilding_Small";
              string soundName = "ui_movebuilding_small";
              // Effect and sound scale with width: small below 2, medium from 2 to under 4, large
              // from 4.
              if (_selectedStructures[j].outerBounds.size.x >= 2)
              {
                effectName = "Effects/PlaceBuilding_Medium";
                soundName = "ui_movebuilding_medium";
              }
              if (_selectedStructures[j].outerBounds.size.x >= 4)
              {
                effectName = "Effects/PlaceBuilding_Large";
                soundName = "ui_movebuilding_large";
              }

              if (DE.isGC)
              {
                RenderObjectManager.CreatePrefabEffect(effectName, _selectedStructures[j].position2D, 1f);
                AudioManager.Play(soundName, _selectedStructures[j]);
              }
            }
          }
          SelectStructure(null);
          return true;
        }
      }
    }
    return false;
  }

  static void Update_Moving_TintColor()
  {
    if (_selectedStructures.Count == 0)
    {
      return;
    }
    for (int i = 0; i < _selectedStructures.Count; ++i)
    {
      // A red tint marks a position where the structure cannot exist; grey marks one where it can.
      if (!_selectedStructures[i].CanExistAtCurrentPosition())
      {
        _selectedStructures[i].renderObject.ApplyTintColor(new Color(1f, 0.2f, 0.2f, 0.8f));
      }
      else
      {
        _selectedStructures[i].renderObject.ApplyTintColor(new Color(0.8f, 0.8f, 0.8f, 0.8f));
      }

      if (_selectedStructures[i].renderObject != null)
      {
        var dc = _selectedStructures[i].renderObject.GetDrawCall();
        if (dc != null)
        {
          var p = dc.GetGameObject().transform.localPosition;
          // Local z is forced to -100 on every frame while the structures are moving.
          p.z = -100;
          dc.GetGameObject().transform.localPosition = p;
        }
      }
    }
  }

  public static void BuildStructureAtPosition(string objectTypeId, Vector2 pos)
  {
    DEObject_Structure d = DEObjectFactory.Create<DEObject_Structure>(objectTypeId);
    // An unknown type id returns without changing the current selection.
    if (d == null)
    {
      return;
    }
    // The current screen must be a GameScreen_Town for the world to be found.
    d.world = (Game.currentScreen as GameScreen_Town).world;
    d.hitPoints = d.CalcMaxHitPoints();
    d.CreateRenderObject();
    d.level = 1;
    d.id = -1;
    d.SetPosition(pos);

    // Selecting in build mode puts the state straight into Moving, so the new preview follows the
    // next drag.
    SelectStructure(d, true);
  }
}
