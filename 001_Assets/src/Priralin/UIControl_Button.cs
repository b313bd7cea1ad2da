/*
 * A clickable control, built on a container, that reads mouse and touch input every frame, tracks
 * a press from start to release and forwards clicks to its handlers. It switches among up to three
 * child visuals (normal, down, disabled), created from ids in its info or found afterwards by the
 * child names "normal", "down" and "disabled". Update must run every frame: it clears the
 * one-frame flags, runs the disabled or enabled path, then the optional auto-repeat. Two kinds of
 * static state are shared by all buttons. buttonDown limits presses to one button when
 * allowOnlyOneButtonDown is set, and the last-click fields debounce clicks across buttons.
 */
using UnityEngine;
using System;

namespace Priralin
{
    /// <summary>
    /// Represents a ui button
    /// </summary>
    public class UIControl_Button : UIControl_Container
    {
        /// <summary>
        /// Each visual may be null, in which case that state shows nothing of its own.
        /// SetActiveControl shows one of them and hides the others.
        /// </summary>
        protected UIControl controlNormal;
        protected UIControl controlDown;
        protected UIControl controlDisabled;

        /// <summary>
        /// isPressed stays true across frames while a press is held over the button. isPressedOnce
        /// and wasPressed are one-frame flags, cleared at the start of every Update and set only in
        /// the frame a press begins or ends.
        /// </summary>
        protected bool isPressed;
        protected bool isPressedOnce;
        protected bool wasPressed;
        /// <summary>
        /// Records whether any touch, or the left or right mouse button, was held at the end of the
        /// last enabled update. Because of it, a press that began elsewhere is not picked up when
        /// the pointer is dragged onto the button.
        /// </summary>
        protected bool wasDown;
        protected bool clickedOnce;
        /// <summary>
        /// Mirrors the last state applied, so the disabled and enabled transitions swap visuals
        /// once per change rather than every frame.
        /// </summary>
        protected bool disabled;
        protected bool firstUpdate = true;
        /// <summary>
        /// Set when a scroll-sensitive press drifts too far. After that, the release neither
        /// reports a click through Clicked nor calls OnClick.
        /// </summary>
        protected bool shouldCancelClick;

        /// <summary>
        /// Screen position, with y flipped, where the current press began. Both drift checks
        /// measure from it.
        /// </summary>
        protected Vector2 pressPosition = Vector2.zero;

        // Indicates whether the button can be interacted with or not.
        public bool enabled = true;

        /// <summary>
        /// Seconds the button has been held for auto-repeat, reset to zero whenever it is not held.
        /// </summary>
        protected float autoRepeatTimer = 0; //for the timer that fires the auto repeat

        /// <summary>
        /// Hides all three visuals and shows c. Passing null leaves all three hidden.
        /// </summary>
        protected void SetActiveControl(UIControl c)
        {
            if (controlNormal != null) controlNormal.visible = false;
            if (controlDown != null) controlDown.visible = false;
            if (controlDisabled != null) controlDisabled.visible = false;
            if (c != null) c.visible = true;
        }

        /// <summary>
        /// The visuals built from ids are added before base.Init, without realigning. The children
        /// described by info only exist after base.Init, so the name-based lookup for any missing
        /// visual has to come afterwards.
        /// </summary>
        public override void Init(UIControlInfo info)
        {
            controlNormal = UISystem.CreateControl<UIControl>(info.normalControlId);
            controlDown = UISystem.CreateControl<UIControl>(info.downControlId);
            controlDisabled = UISystem.CreateControl<UIControl>(info.disabledControlId);

            if (controlNormal != null) Add(controlNormal, false);
            if (controlDown != null) Add(controlDown, false);
            if (controlDisabled != null) Add(controlDisabled, false);

            base.Init(info);

            if (controlNormal == null) controlNormal = FindControl<UIControl>("normal");
            if (controlDown == null) controlDown = FindControl<UIControl>("down");
            if (controlDisabled == null) controlDisabled = FindControl<UIControl>("disabled");

            // Makes the first Update show the normal visual, once the visuals exist and
            // base.Update has run.
            firstUpdate = true;
        }

        /// <summary>
        /// Latched once the pointer drifts past the limit. It stays set until no touch and no left
        /// mouse button remain, so a scrolling gesture cannot start repeating again while it is
        /// still under way.
        /// </summary>
        private bool Update_AutoRepeat_cancelClicks = false;

        /// <summary>
        /// The button that took the current press, shared by all buttons. With
        /// allowOnlyOneButtonDown, other buttons ignore input while it is set. It is cleared once
        /// nothing is held.
        /// </summary>
        public static UIControl_Button buttonDown = null;

        static DateTime OnClick_LastClick = DateTime.MinValue;
        static UIControl_Button OnClick_LastButton = null;
        /// <summary>
        /// Calls OnClick on every non-null handler in order, unless a different button clicked less
        /// than 0.25 s ago; the same button is never blocked. Example: A clicks at 0.0 s, B at 0.1
        /// s is dropped, A again at 0.1 s passes, B at 0.35 s passes.
        /// </summary>
        protected virtual void OnClick()
        {
            if (DateTime.Now.Subtract(OnClick_LastClick).TotalSeconds > 0.25f || OnClick_LastButton == this)
            {
                OnClick_LastClick = DateTime.Now;
                OnClick_LastButton = this;

                UIControlHandler ch;

                if (handlers != null)
                {
                    for (int i = 0; i < handlers.Count; i++)
                    {
                        ch = handlers[i];
                        if (ch != null) ch.OnClick();
                    }
                }
            }
        }

        /// <summary>
        /// True only during the Update in which a release happened, because wasPressed is cleared
        /// each frame. It is false while the button is invisible or the press was cancelled.
        /// </summary>
        public bool Clicked()
        {
            return visible && wasPressed && !shouldCancelClick;
        }

        /// <summary>
        /// Returns true to the first caller in a click frame. Later calls in the same frame get
        /// false until the next Update clears clickedOnce.
        /// </summary>
        public bool ClickedOnce()
        {
            if (Clicked() && !clickedOnce)
            {
                clickedOnce = true;
                return true;
            }
            return false;
        }

        public bool IsPressedOnce()
        {
            return isPressedOnce;
        }

        public bool IsPressed()
        {
            return isPressed;
        }

        /// <summary>
        /// Auto-repeat runs even on the disabled path, but it checks enabled itself before
        /// repeating.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (firstUpdate)
            {
                SetActiveControl(controlNormal);
                firstUpdate = false;
            }

            wasPressed = false;
            isPressedOnce = false;
            clickedOnce = false;

            if (!enabled)
            {
                Update_Disabled();
            }
            else
            {
                Update_Enabled();
            }

            Update_AutoRepeat();
        }

        /// <summary>
        /// Runs once per transition: it drops any press and shows the disabled visual. buttonDown
        /// is left as it was.
        /// </summary>
        void Update_Disabled()
        {
            if (!disabled)
            {
                disabled = true;
                isPressed = false;
                wasPressed = false;
                SetActiveControl(controlDisabled);
            }
        }

        protected virtual void Update_Enabled()
        {
            if (disabled)
            {
                SetActiveControl(controlNormal);
                isPressed = false;
                wasPressed = false;
                disabled = false;
            }

            // Returning here also skips the wasDown and buttonDown updates at the end, so both
            // keep their last values while interaction is blocked.
            if (!CanInteract()) return;

            bool isOver = IsMouseOrTouchOver();

            // Input counts only when the pointer is over the button and either any button may be
            // held, this button already owns the press, or no button owns it.
            if (isOver
                && ((!info.allowOnlyOneButtonDown) //any button can be held
                    || (buttonDown == this) //you are the chosen button
                    || (buttonDown == null))) //no button is chosen
            {
                if (IsMouseButtonPressed()) //button is down
                {
                    // A new press starts only if nothing was held at the end of the last update,
                    // meaning the press began this frame over the button. Holding the pointer
                    // while sliding onto the button does not press it. A press already under way
                    // is continued.
                    if (isPressed || !wasDown)
                    {
                        buttonDown = this;//choose the button that was pressed

                        if (!isPressed)
                        {
                            isPressed = true;
                            isPressedOnce = true;
                            SetActiveControl(controlDown);

                            pressPosition = GetMouseOrTouchPosition();
                            shouldCancelClick = false;
                        }
                        else //already pressed, check if we moved too much
                        {
                            if (info != null && info.scrollSensitive)
                            {
                                // The drift limit is 50 pixels, compared squared. Moving by
                                // (30,45) from the press point gives 900+2025=2925, which is more
                                // than 2500, so the click is cancelled and the press dropped.
                                if ((pressPosition - GetMouseOrTouchPosition()).sqrMagnitude > 50 * 50)
                                {
                                    shouldCancelClick = true;
                                    isPressed = false;
                                }
                            }
                        }
                    }
                }
                else //button was down but no more
                {
                    // A release while over the button shows the normal visual, flags wasPressed
                    // for this frame and calls OnClick unless the press was cancelled.
                    if (isPressed)
                    {
                        SetActiveControl(controlNormal);
                        isPressed = false;
                        wasPressed = true;
                        if (!shouldCancelClick)
                        {
                            OnClick();
                        }
                    }
                }
            }
            else
            {
                // The pointer left the button, or another button owns the press. The press is
                // dropped with no click, so releasing outside never clicks.
                if (isPressed)
                {
                    SetActiveControl(controlNormal);
                    isPressed = false;
                    wasPressed = false;
                }
            }

            // Counts a touch anywhere on screen, not only over this button, as well as the left
            // and right mouse buttons.
            wasDown = Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetMouseButton(1);
            if (!wasDown) buttonDown = null; //nothing is held, so no button stays chosen
        }

        /// <summary>
        /// For autoRepeat buttons held over while enabled, the first repeat fires after 0.7 s. The
        /// timer is then set back to 0.65, so each later repeat fires once another 0.05 s has built
        /// up. Releasing or leaving resets it to zero.
        /// </summary>
        void Update_AutoRepeat()
        {
            if (!info.autoRepeat) return;

            //If the mouse or touch went too far, registers that clicks should be canceled and not repeat
            if (info.scrollSensitive)
            {
                if ((pressPosition - GetMouseOrTouchPosition()).sqrMagnitude > 50 * 50)
                {
                    Update_AutoRepeat_cancelClicks = true;
                }
            }

            //Makes sure you have no more mouse buttons or screen touches, if not then allow to repeat again
            if (Input.touchCount == 0 && !Input.GetMouseButton(0))
            {
                Update_AutoRepeat_cancelClicks = false;
            }

            //If the click was cancelled then stop here
            if (Update_AutoRepeat_cancelClicks)
            {
                return;
            }

            //Auto repeat the press
            if(enabled && IsMouseOrTouchOver() && IsMouseButtonPressed()){
                autoRepeatTimer += Time.deltaTime;
                if(autoRepeatTimer > 0.7f){
                    autoRepeatTimer = 0.65f;
                    // Clears wasDown, which the next frame's Update_Enabled reads when deciding
                    // whether a press may start.
                    wasDown = false;
                    OnClick();
                }
            } else {
                autoRepeatTimer = 0;
            }
        }

        private bool HasActiveTouch()
        {
            // True if any touch over the control's bounds, ignoring clipping, is in the Began,
            // Moved or Stationary phase. Ended and Canceled touches do not count.
            if (Input.touchCount > 0)
            {
                Vector2 pos;
                foreach (Touch t in Input.touches)
                {
                    pos = t.position;
                    // Unity reports pointer positions from the bottom-left of the screen. Flipping
                    // y gives the top-left origin that Collide expects.
                    pos.y = Screen.height - pos.y;
                    if (Collide(pos))
                    {
                        switch(t.phase)
                        {
                            case TouchPhase.Began:
                            case TouchPhase.Moved:
                            case TouchPhase.Stationary:
                                return true;
                            default:
                                break;
                        }
                    }
                }
            }
            return false;
        }

        protected bool IsMouseButtonPressed()
        {
            // Left or right mouse button held, or an active touch over the button.
            return Input.GetMouseButton(0) || Input.GetMouseButton(1) || HasActiveTouch();
        }

        //relative to control
        protected Vector2 GetMouseOrTouchPosition()
        {
            // The loop returns on its first pass, so this gives the first touch's position when
            // any touch exists and the mouse position otherwise, both in flipped screen
            // coordinates.
            Vector2 pos;
            foreach (Touch t in Input.touches)
            {
                pos = t.position;
                pos.y = Screen.height - pos.y;
                return pos;
            }
            pos = Input.mousePosition;
            pos.y = Screen.height - pos.y;
            return pos;
        }

        //relative to control
        protected bool IsMouseOrTouchOver()
        {
            // A hit by any touch counts. If no touch hits, the mouse position is tested, even
            // while touches exist.
            Vector2 pos;
            if (Input.touchCount > 0)
            {
                foreach (Touch t in Input.touches)
                {
                    pos = t.position;
                    pos.y = Screen.height - pos.y;
                    if (CollideWithClipping(pos))
                    {
                        return true;
                    }
                }
            }
            pos = Input.mousePosition;
            pos.y = Screen.height - pos.y;
            return CollideWithClipping(pos);
        }

        private bool CollideWithClipping(Vector2 pos)
        {
            // The position must first be inside the bounds. With clipping enabled it must also be
            // inside the clip rect, unless ComputeClippingRect yields no rect, in which case the
            // bounds hit alone counts.
            if (Collide(pos))
            {
                if (!info.enableClipping)
                {
                    return true;
                }
                else
                {
                    Rect r;
                    return !ComputeClippingRect(out r) || r.Contains(pos);
                }
            }
            return false;
        }
    }
}
