/// <summary>
/// Extends the attack battle screen with a static entry point that prepares a new_battle request
/// and switches to the load screen.
/// </summary>
public class GameScreen_Town_Battle_Attack_Intro : GameScreen_Town_Battle_Attack
{
    public GameScreen_Town_Battle_Attack_Intro()
    {
    }

    // The player's first battle: a matchmade attack, shown on the intro screen.
    public static void StartIntro()
    {
        GameScreen_Load.nextScreenId = GameScreenId.Town_Intro;
        GameScreen_Load.serverRequest = new DEServerRequest();
        GameScreen_Load.serverRequest.SetString("action", "new_battle");
        // The stored HomeTownID is the attacker, or -1 if none is stored; the target and battle
        // ids are both -1.
        GameScreen_Load.serverRequest.SetInt("attackerId", UnityEngine.PlayerPrefs.GetInt("HomeTownID", -1));
        GameScreen_Load.serverRequest.SetInt("targetId", -1);
        GameScreen_Load.serverRequest.SetInt("battleId", -1);
        Game.ActivateScreen(GameScreenId.Load);
    }

}
