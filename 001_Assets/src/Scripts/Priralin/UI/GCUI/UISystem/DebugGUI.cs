using UnityEngine;

namespace Priralin {
// OnGUI helpers for the UI debug overlay: a control's rect outline and a shadowed label.
public static class DebugGUI {
    public static void DebugRenderRect(Rect r) {
        GUI.Box(r, string.Empty);
    }

    public static void Label(Rect r, string text, Color textColor, Color shadowColor) {
        Color oldColor = GUI.color;

        GUI.color = shadowColor;
        GUI.Label(new Rect(r.x + 1, r.y + 1, r.width, r.height), text);
        GUI.color = textColor;
        GUI.Label(r, text);

        GUI.color = oldColor;
    }
}
}
