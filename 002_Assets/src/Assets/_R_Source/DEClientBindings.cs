public static class DEClientBindings
{
    public static void Init()
    {
    }

    public static void AddDebugMenuOptions()
    {
    }
}
