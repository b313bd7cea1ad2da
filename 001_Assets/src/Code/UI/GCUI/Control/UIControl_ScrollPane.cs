/*
 * Implements drag-to-scroll for a container. Each frame, while interaction is allowed, a
 * three-state machine reads the first touch or the left or right mouse button. It moves every
 * child by the drag delta, limited to the allowed axes, and then pushes the children back so they
 * stay inside the pane's screen rect. A press must travel past the tolerance before any movement
 * is applied, and the held-back distance is then released gradually. After release, the smoothed
 * last delta keeps scrolling the children as momentum, scaled each frame by the info's momentum
 * factor.
 */
using System;

using UnityEngine;

namespace Priralin {
public class UIControl_ScrollPane : UIControl_Container {
    /// <summary>
    /// Set from the info's axis string in Init. The invalid value disables scrolling entirely, and
    /// X or Y zeroes the other component of every scroll delta.
    /// </summary>
    public UIAxis allowedMovement = UIAxis.XY;

    /// <summary>
    /// Idle waits for a press. Scrolling follows a press that began inside the pane while its
    /// children overflow it. NotScrolling absorbs a press that began outside until it is released,
    /// so dragging into the pane does not start a scroll.
    /// </summary>
    enum State {
        Idle,
        Scrolling,
        NotScrolling
    }

    /// <summary>
    /// Compared as a squared length, so content starts moving only after the press has travelled
    /// more than 25 pixels in total (625 squared).
    /// </summary>
    public const float movementTolerancePixels = 25f;

    Vector2 previousPos;

    Vector2 cumulativeTranslation = Vector2.zero;
    /// <summary>
    /// Smoothed per-frame movement, kept as a velocity. It is decayed and applied while Idle to
    /// give momentum after release.
    /// </summary>
    Vector2 lastDelta;

    State state = State.Idle;

    bool exceededMovementTolerance = false;

    void Update_Scrolling() {
        if (allowedMovement == UIAxis.invalid)
            return;

        switch (state) {
        default:
        case State.Idle:
            exceededMovementTolerance = false;
            cumulativeTranslation = Vector2.zero;

            Vector2 pos;
            // A press inside the pane starts scrolling only when the children overflow it. A press
            // inside a pane whose children fit leaves the state Idle.
            if (GetMouseOrTouchPosition(out pos)) {
                if (Collide(pos)) {
                    if (!ChildrenFitContainer()) {
                        previousPos = pos;
                        state = State.Scrolling;
                    }
                }
                else {
                    state = State.NotScrolling;
                }
            }

                // Momentum is applied on every Idle frame, including the frame in which a press
                // switches to Scrolling. It stops once the squared length falls to 0.0001 or less.
                if (lastDelta.sqrMagnitude > .0001f) {
                    float kFriction = info.momentumFactor;

                    lastDelta *= kFriction;
                    ScrollContents(lastDelta);
                }

                break;

            case State.NotScrolling:
                if (!GetMouseOrTouchPosition(out pos))
                    state = State.Idle;
                break;

            case State.Scrolling:
                if (GetMouseOrTouchPosition(out pos)) {
                    Vector2 delta = pos - previousPos;

                    delta = ComputeTranslationWithTolerance(delta, ref cumulativeTranslation, ref exceededMovementTolerance);

                    // A faster drag replaces the velocity at once, while a slower one pulls it 30%
                    // of the way toward the new delta. For example, lastDelta (10,0) and delta
                    // (0,0) give (7,0), so pausing before release leaves little momentum.
                    if (delta.sqrMagnitude > lastDelta.sqrMagnitude) {
                        lastDelta = delta;
                    }
                    else {
                        float kFriction = 0.3f;

                        lastDelta = lastDelta + (delta - lastDelta) * kFriction;
                    }

                    // Updated with the raw position even when the tolerance returned zero, so the
                    // held-back distance lives only in cumulativeTranslation.
                    previousPos = pos;

                    ScrollContents(delta);
                }
                else {
                    state = State.Idle;
                }
                break;
        }
    }

    /// <summary>
    /// Measures the children with the UIChildrenBounds visitor and compares them with the pane's
    /// width and height. Children of exactly equal size count as fitting.
    /// </summary>
    private bool ChildrenFitContainer() {
        UIChildrenBounds getBounds = new UIChildrenBounds(this);

        Accept(getBounds);

        Rect childrenDimensions = getBounds.bounds;

        return childrenDimensions.width <= width && childrenDimensions.height <= height;
    }

    /// <summary>
    /// While any finger or the left mouse button is down, this returns zero and sums the deltas
    /// until the total exceeds the tolerance; the frame that crosses it also returns zero. After
    /// that, each call returns the new delta plus 20% of the sum and keeps 80%: a sum of (30,0)
    /// with delta (2,0) gives (8,0) and leaves (24,0). With no press, the sum and the flag reset.
    /// </summary>
    public static Vector2 ComputeTranslationWithTolerance(Vector2 delta, ref Vector2 cumulativeTranslation, ref bool exceededTolerance) {
        if (UnityEngine.Input.GetMouseButton(0) || UnityEngine.Input.touchCount > 0) {
            if (exceededTolerance) {
                float kFriction = .2f;

                Vector2 result = (cumulativeTranslation * kFriction) + delta;

                cumulativeTranslation = cumulativeTranslation * (1f - kFriction);

                return result;
            }
            else {
                cumulativeTranslation = cumulativeTranslation + delta;

                if (cumulativeTranslation.sqrMagnitude > movementTolerancePixels * movementTolerancePixels) {
                    exceededTolerance = true;
                }
            }
        }
        else {
            cumulativeTranslation = Vector2.zero;

            exceededTolerance = false;
        }

        return Vector2.zero;
    }

    public void ScrollContents(Vector2 delta) {
        ScrollChildren(delta);

        RestrainChildrenToExtents();
    }

    /// <summary>
    /// Bounds are in screen coordinates with y growing downward. Bottom and right gaps are closed
    /// first, then the top and left checks overwrite them, so content smaller than the pane lines
    /// up with its top-left. For example, children at x 10–60 in a pane at x 0–100 first get +40,
    /// and then -10 wins.
    /// </summary>
    private void RestrainChildrenToExtents() {
        Rect mineBounds = ComputeScreenRect();

        UIChildrenBounds getBounds = new UIChildrenBounds(this);

        Accept(getBounds);

        Rect childrenBounds = getBounds.bounds;

        // apply corrections if necessary
        Vector2 correction = Vector2.zero;

        if (childrenBounds.yMax < mineBounds.yMax) {
            correction.y = (mineBounds.yMax - childrenBounds.yMax);
        }
        if (childrenBounds.xMax < mineBounds.xMax) {
            correction.x = (mineBounds.xMax - childrenBounds.xMax);
        }
        if (childrenBounds.y > mineBounds.y) {
            correction.y = (mineBounds.y - childrenBounds.y);
        }
        if (childrenBounds.x > mineBounds.x) {
            correction.x = (mineBounds.x - childrenBounds.x);
        }
        // The correction goes through ScrollChildren, so an axis that is not allowed is never
        // corrected.
        if (correction.sqrMagnitude > .0001f)
            ScrollChildren(correction);
    }

    private void ScrollChildren(Vector2 delta) {
        if (allowedMovement == UIAxis.X)
            delta.y = 0;
        else if (allowedMovement == UIAxis.Y)
            delta.x = 0;

        for (int i = 0; i < children.Count; ++i) {
            UIControl child = children[i];

            child.position = child.position + delta;
        }
    }

    /// <summary>
    /// Scrolling runs before base.Update, so the children update at their new positions in the same
    /// frame.
    /// </summary>
    public override void Update() {
        if (CanInteract())
            Update_Scrolling();

        base.Update();
    }

    /// <summary>
    /// The first touch takes priority over the mouse. The y value is flipped so that 0 is the top
    /// of the screen, matching the rects used by Collide and the bounds code.
    /// </summary>
    bool GetMouseOrTouchPosition(out Vector2 pos) {
        foreach (Touch touch in Input.touches) {
            pos = touch.position;
            pos.y = Screen.height - pos.y;

            return true;
        }

        if (Input.GetMouseButton(0) || Input.GetMouseButton(1)) {
            pos = Input.mousePosition;
            pos.y = Screen.height - pos.y;

            return true;
        }

        pos = Vector2.zero;

        return false;
    }

    public override void Init(UIControlInfo info) {
        base.Init(info);

        // A null axis keeps the XY default.
        if (info.axis != null)
            allowedMovement = UIAxis.FromString(info.axis);
    }
}
}
