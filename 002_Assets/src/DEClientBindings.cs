/// <summary>
/// Init does nothing; AddDebugMenuOptions registers two AudioManager debug options under the
/// "Audio" group.
/// </summary>
public static class DEClientBindings
{
    public static void Init()
    {
    }

    public static void AddDebugMenuOptions()
    {
        DebugMenu.AddMenuOption(AudioManager.DebugMenuAudioEnabled, "Audio");
        DebugMenu.AddMenuOption(AudioManager.DebugMenuAudioDebugging, "Audio");
    }
}
