public class GameScreen_Town_Battle_Attack_Intro : GameScreen
{
    public GameScreen_Town_Battle_Attack_Intro()
    {
    }

    public static void StartIntro()
    {
    }

}
