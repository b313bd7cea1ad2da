/*
 * MonoBehaviour for inspecting a control in play mode. On each OnGUI it can outline the control's
 * subtree within the chosen depth range through UIDebugRender, and log the control's ToString
 * once.
 */
using UnityEngine;

namespace Priralin {
public class UIDebug : MonoBehaviour {
    public bool debugRender;
    public int debugRenderMinDepth;
    public int debugRenderMaxDepth;
    public bool traceSubtree;

    public UIControl control;

    private void OnGUI() {
        if (control != null) {
            if (debugRender) {
                UIDebugRender visitor = new UIDebugRender(debugRenderMinDepth, debugRenderMaxDepth);

                control.Accept(visitor);
            }

            if (traceSubtree) {
                Debug.Log(control.ToString());
            }
        }

        // Cleared on every OnGUI, so setting traceSubtree logs only once.
        traceSubtree = false;
    }
}
}
