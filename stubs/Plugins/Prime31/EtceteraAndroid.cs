// Stand-in for the Prime31 Etcetera Android plugin (EtceteraAndroid / EtceteraAndroidManager): a native alert is shown,
// but no one is there to press its buttons, so alertButtonClickedEvent is never raised.
using System;

public static class EtceteraAndroid
{
    public static void showAlert( string title, string message, string positiveButton, string negativeButton )
    {
        Console.WriteLine( "Etcetera alert: " + title + " " + message + " [" + positiveButton + "] [" + negativeButton + "]" );
    }
}

public static class EtceteraAndroidManager
{
#pragma warning disable 67
    public static event Action<string> alertButtonClickedEvent;
#pragma warning restore 67
}
