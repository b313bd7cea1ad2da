/*
 * Runs the boot sequence as a screen. Each activation resets the message and chat clients, starts
 * a new DEBootProcess on the shared server connection and shows the splash screen. Update then
 * polls that process and, once it completes, moves on to the intro battle or the home town.
 */
using Priralin;

public class GameScreen_Boot : GameScreen
{
    private DEBootProcess bootProcess;

    public static void GoTo()
    {
        Game.ActivateScreen (GameScreenId.Boot);
    }

    public override void OnActivate ()
    {
        DEMessageClient.Reset();
        DEChatClientManager.Reset();
        bootProcess = new DEBootProcess(Game.serverConnection);
        bootProcess.Start();
        // Checked first so that returning to boot after a retry does not add a second splash
        // screen.
        if(Game.uiDrawCall.FindControl<UIControl_Container> ("splashScreen", true) == null)
        {
            Game.uiDrawCall.Add(UISystem.CreateControl("splashScreen"));
        }
        Analytics.LogScreen("Boot");
    }

    public override void Update ()
    {
        base.Update ();
        if(bootProcess.isBootComplete)
        {
            if(DE.isGC && bootProcess.isPlayersFirstSession)
                GameScreen_Town_Battle_Attack_Intro.StartIntro();
            else
                GameScreen_Town_Home.GoTo();
        }
    }

    public float PercentageComplete()
    {
        return bootProcess.PercentageComplete();
    }
}
