/*
 * Battle-screen variant that shows "attacker vs defender" from the "vsInfo" template, using the
 * container lifecycle inherited from the player info group. Outside a battle screen it logs an
 * error and stays hidden. Otherwise it ignores the base flags and is visible until the battle has
 * ended.
 */
using Priralin;

public class UIGroup_PlayerVSInfo : UIGroup_PlayerInfo
{
	public override bool ShouldBeVisible()
	{
		if (!(Game.currentScreen is GameScreen_Town_Battle))
		{
			DEDebug.LogError.Invoke("using UIGroup_PlayerVSInfo outside a battle screen.");
			return false;
		}
		return !UIGroupState.hasBattleEnded;
	}

	public override void Show()
	{
		if (container == null)
		{
			container = UISystem.CreateControl<UIControl_Container>("vsInfo");
			Game.uiDrawCall.Add(container);
			// Stays empty, giving a blank label, when the screen or either world is missing.
			string text = "";
			if (Game.currentScreen is GameScreen_Town_Battle battleScreen && battleScreen.attackerWorld != null && battleScreen.world != null)
			{
				text = battleScreen.attackerWorld.playerName + " vs " + battleScreen.world.playerName;
				// Only the defender's group name is appended, in the same colour codes as the
				// player info.
				if (battleScreen.world.groupName != null && battleScreen.world.groupName.Length > 0)
				{
					text = text + " #AAAAAAFF[" + battleScreen.world.groupName + "]#FFFFFFFF";
				}
			}
			else
			{
				DEDebug.LogError.Invoke("Attempt to use UIGroup_PlayerVSInfo outside a GameScreen_Town_Battle screen?");
			}
			container.FindControl<UIControl_Label>("playerNames", recursive: true).text = text;
		}
	}
}
