/// <summary>
/// Extends the attack battle screen with an empty constructor and no added members.
/// </summary>
public class GameScreen_Town_Battle_Attack_SinglePlayer : GameScreen_Town_Battle_Attack
{
    public GameScreen_Town_Battle_Attack_SinglePlayer()
    {
    }
}
