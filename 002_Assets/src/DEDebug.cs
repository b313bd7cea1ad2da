/// <summary>
/// Routes logging through three reassignable static delegates that start as Unity's Debug methods.
/// LogErrorWithStackTrace appends the current stack trace before calling LogError.
/// </summary>
public struct DEDebug
{
    public static LogFunc LogError = UnityEngine.Debug.LogError;
    public static LogFunc Log = UnityEngine.Debug.Log;
    public static LogFunc LogWarning = UnityEngine.Debug.LogWarning;

    public delegate void LogFunc(string message);

    public static void LogErrorWithStackTrace(string message)
    {
        message = message + "\nStackTrace:\n" + System.Environment.StackTrace;
        LogError(message);
    }
}
