namespace Priralin {
// The directions a scroll pane lets its content move in: "x", "y" or "xy" (info.axis).
public class UIAxis {
    public static readonly UIAxis X = new UIAxis();
    public static readonly UIAxis Y = new UIAxis();
    public static readonly UIAxis XY = new UIAxis();
    public static readonly UIAxis invalid = new UIAxis();

    private UIAxis() {}

    public static UIAxis FromString(string s) {
        switch (s.Trim().ToLower()) {
            case "x": return X;
            case "y": return Y;
            case "xy": return XY;
            default: return invalid;
        }
    }
}
}
