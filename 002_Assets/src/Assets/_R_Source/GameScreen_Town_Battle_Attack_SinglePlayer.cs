public class GameScreen_Town_Battle_Attack_SinglePlayer : GameScreen
{
    public GameScreen_Town_Battle_Attack_SinglePlayer()
    {
    }
}
