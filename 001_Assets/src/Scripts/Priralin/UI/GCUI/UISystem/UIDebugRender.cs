/*
 * Visitor that outlines the screen rect of each visible control in a subtree from minDepth up to,
 * but not including, maxDepth. Each outline is labelled with the control's id when that id is
 * non-empty.
 */
using UnityEngine;

namespace Priralin {
public class UIDebugRender : UIControlVisitor {
    private int maxDepth;
    private int minDepth;

    public UIDebugRender(int minDepth, int maxDepth) {
        this.minDepth = minDepth;
        this.maxDepth = maxDepth;
    }

    public static void Do(UIControl control, int minDepth, int maxDepth) {
        control.Accept(new UIDebugRender(minDepth, maxDepth));
    }

    public VisitResult Visit(UIControl c, int depth) {
        // A maxDepth of zero or less means no limit. Null or hidden controls skip their whole
        // branch.
        if (maxDepth > 0 && depth >= maxDepth)
            return VisitResult.SkipBranch;
        if ((c == null) || (!c.visible))
            return VisitResult.SkipBranch;

        // Controls shallower than minDepth are not drawn, but their children are still visited.
        if (depth >= minDepth) {
            Rect dims = c.ComputeScreenRect();

            DebugGUI.DebugRenderRect(dims);
            if (c.id != null && c.id.Length > 0)
                DebugGUI.Label(dims, c.id, Color.green, Color.black);
        }

        return VisitResult.Continue;
    }
}
}
