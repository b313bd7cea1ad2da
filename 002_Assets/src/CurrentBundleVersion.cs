/// <summary>
/// Holds the bundle version as the fixed string "21".
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "21";
}
