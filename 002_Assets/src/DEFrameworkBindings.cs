// Binds the game's hooks to the Priralin framework: the game's log goes through the framework's log.
public static class DEFrameworkBindings
{
    public static void Init()
    {
        DEDebug.Log = Middleware.Log;
        DEDebug.LogWarning = Middleware.LogWarning;
        DEDebug.LogError = Middleware.LogError;
    }
}
