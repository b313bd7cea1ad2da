using UnityEngine;

namespace Priralin {
// Visits a container's visible descendants and gathers the screen rect that holds them all (the container itself
// is left out).
public class UIChildrenBounds : UIControlVisitor {
    public Rect bounds = new Rect(0, 0, 0, 0);

    private UIControl_Container root;
    private bool empty = true;

    public UIChildrenBounds(UIControl_Container root) {
        this.root = root;
    }

    public VisitResult Visit(UIControl c, int depth) {
        if (c == root)
            return VisitResult.Continue;
        if (!c.visible)
            return VisitResult.SkipBranch;

        Rect r = c.ComputeScreenRect();
        if (empty) {
            bounds = r;
            empty = false;
        }
        else {
            float x = Mathf.Min(bounds.x, r.x);
            float y = Mathf.Min(bounds.y, r.y);
            bounds = new Rect(x, y, Mathf.Max(bounds.xMax, r.xMax) - x, Mathf.Max(bounds.yMax, r.yMax) - y);
        }

        return VisitResult.Continue;
    }
}
}
