// Base of the screens that show a battle: the town attacked (world) and the attacker's town.
public class GameScreen_Town_Battle : GameScreen_Town
{
	public DEGameState attackerWorld;

	public virtual bool HasBattleStarted()
	{
		return true;
	}

	public virtual bool HasBattleEnded()
	{
		return true;
	}

	public override void OnDeactivate()
	{
		if (attackerWorld != null)
		{
			attackerWorld.Shutdown();
			attackerWorld = null;
		}

		base.OnDeactivate();
	}
}
