// Stand-in for the Facebook Unity SDK (6.x): FB is a sign-in service that starts up but where nobody is ever
// logged in; a login request answers that the user cancelled.
using Facebook;

namespace Facebook
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate( bool isUnityShown );
    public delegate void FacebookDelegate( FBResult result );
}

public class FBResult
{
    public string Error { get; private set; }
    public string Text { get; private set; }

    public FBResult( string text, string error )
    {
        Text = text;
        Error = error;
    }
}

public static class FB
{
    public static bool IsLoggedIn
    {
        get { return false; }
    }

    public static void Init( InitDelegate onInitComplete, HideUnityDelegate onHideUnity )
    {
        if( onInitComplete != null )
        {
            onInitComplete();
        }
    }

    // Nobody is ever logged in, so there is no session to close.
    public static void Logout()
    {
    }

    public static void Login( string scope, FacebookDelegate callback )
    {
        if( callback != null )
        {
            callback( new FBResult( "{\"is_logged_in\":false,\"cancelled\":true}", null ) );
        }
    }
}
