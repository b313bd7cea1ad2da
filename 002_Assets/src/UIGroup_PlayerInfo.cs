/*
 * Shows the player's name, an optional group tag and total points from the "playerInfo" template.
 * The text is read from the town world once in Show and stays as it is until the group is hidden
 * and shown again. The protected container lets the versus subclass reuse the same lifecycle.
 */
using Priralin;

public class UIGroup_PlayerInfo : UIGroup
{
	protected UIControl_Container container;

	public override void Shutdown()
	{
		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}

	public override bool IsVisible()
	{
		return container != null;
	}

	public override bool ShouldBeVisible()
	{
		if (!UIGroupState.fullScreenWindowOpen && !UIGroupState.chatPanelOpen)
		{
			// Hidden while any full-screen window or the chat panel is open, even if
			// allowPlayerInfo is set.
			return UIGroupState.allowPlayerInfo;
		}
		return false;
	}

	public override void Hide()
	{
		if (container != null)
		{
			FadeOutAndDie(container);
			container = null;
		}
	}

	public override void Show()
	{
		if (container == null)
		{
			container = UISystem.CreateControl<UIControl_Container>("playerInfo");
			Game.uiDrawCall.Add(container);
			DEGameState world = ((GameScreen_Town)Game.currentScreen).world;
			string text = world.playerName;
			if (world.groupName != null && world.groupName.Length > 0)
			{
				// For a group named G, the text becomes the name followed by "
				// #AAAAAAFF[G]#FFFFFFFF", a grey tag and then white again.
				text = text + " #AAAAAAFF[" + world.groupName + "]#FFFFFFFF";
			}
			container.FindControl<UIControl_Label>("playerName", recursive: true).text = text;
			container.FindControl<UIControl_Label>("totalPoints", recursive: true).text = world.totalPoints.ToString();
		}
	}
}
