/// <summary>
/// Display takes an index and does nothing; the constructor is empty.
/// </summary>
public class PopupWindow_GroupView
{
    public PopupWindow_GroupView()
    {
    }

    public static void Display(int i)
    {
    }
}
