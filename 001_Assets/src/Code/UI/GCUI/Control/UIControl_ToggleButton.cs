/*
 * Button that acts as one member of a radio group. A fresh press over it clears selected on every
 * selected ToggleButton in the same parent and restores their normal or disabled look. It then
 * fires OnClick and stays in the down look as the selected button.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Priralin {
// Simple non-pushing button used for selecting a toggle box icon
public class UIControl_ToggleButton : UIControl_Button {
    public bool selected;

    protected override void Update_Enabled() {
        if (disabled) {
            SetActiveControl(controlNormal);
            disabled = false;
        }

        if (!CanInteract())
            return;

        bool mouseOver = IsMouseOrTouchOver();

        // Checking wasDown makes this fire only on the frame a press begins, not while the press
        // is held.
        if (mouseOver && IsMouseButtonPressed() && !wasDown) {
            UIControl_Container parentContainer = parent;

            if (parentContainer != null) {
                List<UIControl_ToggleButton> siblings = parentContainer.FindControls<UIControl_ToggleButton>(null, false);

                foreach (UIControl_ToggleButton sibling in siblings) {
                    if (sibling.selected) {
                        sibling.selected = false;
                        if (sibling.enabled)
                            sibling.SetActiveControl(sibling.controlNormal);
                        else
                            sibling.SetActiveControl(sibling.controlDisabled);
                    }
                }
            }

            OnClick();

            SetActiveControl(controlDown);

            selected = true;
        }

        // Recorded for any touch or either mouse button on every frame the button can interact.
        wasDown = Input.touchCount > 0 || Input.GetMouseButton(0) || Input.GetMouseButton(1);
    }
}
}
