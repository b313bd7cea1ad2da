using UnityEngine;

public static partial class DebugMenu
{
    // Draws a label at pos and moves pos down to the next row.
    static void DrawLabel(string text, ref Vector2 pos, Vector2 size)
    {
        GUI.Label(new Rect(pos.x, pos.y, size.x, size.y), text);
        pos.y += size.y;
    }

    // Draws a button at pos, moves pos down to the next row, and returns whether it was pressed.
    static bool DrawButton(string text, ref Vector2 pos, Vector2 size)
    {
        bool pressed = GUI.Button(new Rect(pos.x, pos.y, size.x, size.y), text);
        pos.y += size.y;
        return pressed;
    }
}
