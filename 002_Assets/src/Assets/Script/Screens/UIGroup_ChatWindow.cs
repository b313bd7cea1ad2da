/*
 * Hosts the chat window, which has public and group chat panels, a tab button for each and an
 * open/close button. Show creates both panels, wires up the tab buttons and selects the public
 * tab. Selecting a tab tints it white and the other gray, then swaps its panel into
 * active_chat_pane. Update refreshes the active panel, writes the open or closed state to
 * UIGroupState and handles a kick from group chat. The window is hidden whenever a full-screen UI
 * is open.
 */
using UnityEngine;
using Priralin;

public class UIGroup_ChatWindow : UIGroup
{
	UIControl_Container					chatWindow;
	UI_ChatPanel						publicChat;
	UI_ChatPanel						groupChat;
	UI_ChatPanel						activeChatPanel;
	UIHandler_ChatOpenClose				openChatPanelHandler;

	#region Creating and Destroying

	public				UIGroup_ChatWindow			()
	{
	}

	public		override	void			Shutdown	()
	{
		if(chatWindow != null)
		{
			// Shutdown removes the window at once instead of fading it.
			chatWindow.RemoveFromTree();
			chatWindow = null;
		}
		
		groupChat = null;
		publicChat = null;
	}

	#endregion

	#region State Management
	
	public		override	bool			IsVisible	()
	{
		return chatWindow != null;
	}
	
	public		override	bool			ShouldBeVisible	()
	{
		return !UIGroupState.fullScreenUIOpen;
	}

	public		override	void			Hide		()
	{
		if(chatWindow != null)
		{
			// The fade handler removes the window later. The fields are cleared now so IsVisible
			// turns false and Show can rebuild.
			chatWindow.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			
			chatWindow = null;
			// activeChatPanel must be cleared here. Otherwise the next Show's call to
			// HandlePublicButtonPressed could see it already set and skip building the layout.
			activeChatPanel = null;
			publicChat = null;
			groupChat = null;
		}
	}

	public		override	void			Show		()
	{
		if(chatWindow != null)
		{
			DEDebug.LogError("Already showing()?");
			return;
		}
		
		publicChat = new UI_ChatPanel(true);
		groupChat = new UI_ChatPanel(false);
		chatWindow = UISystem.CreateControl<UIControl_Container>("chat_window");

		// Set up the public button
		chatWindow.FindControl<UIControl_Container>("publicButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(HandlePublicButtonPressed));

		// Set up the group button
		chatWindow.FindControl<UIControl_Container>("groupButton", true).FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(HandleGroupButtonPressed));

		// Establish layout
		HandlePublicButtonPressed();

		// Set up the open/close button
		UIControl_Container openCloseButton = chatWindow.FindControl<UIControl_Container>("openCloseButton", true);
		openChatPanelHandler = new UIHandler_ChatOpenClose();
		openCloseButton.FindControl<UIControl_Button>(true).AddHandler(openChatPanelHandler);

		Game.uiDrawCall.Add(chatWindow);
	}

	#endregion

	#region Buttons
	
	void				HandlePublicButtonPressed	()
	{
		// The check ignores a click on the tab that is already active.
		if (activeChatPanel != publicChat)
		{
			// The public button gets turned white, the group button gets dark grey
			chatWindow.FindControl<UIControl_Container>("publicButton", true).FindControl<UIControl_NineSlice>(true).MakeInfoUnique().SetColor(Color.white);
			chatWindow.FindControl<UIControl_Container>("groupButton", true).FindControl<UIControl_NineSlice>(true).MakeInfoUnique().SetColor(Color.gray);
			activeChatPanel = publicChat;
			PostPanelSelectButtonPressed();
		}
	}

	void				HandleGroupButtonPressed	()
	{
		if (activeChatPanel != groupChat)
		{
			// The public button gets turned back to dark grey, the group button gets turned white
			chatWindow.FindControl<UIControl_Container>("publicButton", true).FindControl<UIControl_NineSlice>(true).MakeInfoUnique().SetColor(Color.gray);
			chatWindow.FindControl<UIControl_Container>("groupButton", true).FindControl<UIControl_NineSlice>(true).MakeInfoUnique().SetColor(Color.white);
			activeChatPanel = groupChat;
			PostPanelSelectButtonPressed();
		}
	}
	
	void				PostPanelSelectButtonPressed()
	{
		// Redraw both buttons, and the active chat panel contents
		chatWindow.FindControl<UIControl_Container>("publicButton", true).FindControl<UIControl_NineSlice>(true).DrawCallChanged();
		chatWindow.FindControl<UIControl_Container>("groupButton", true).FindControl<UIControl_NineSlice>(true).DrawCallChanged();

		// The pane is emptied before the new panel is added, so it only ever holds one panel.
		chatWindow.FindControl<UIControl_Container>("active_chat_pane", true).RemoveAll();
		chatWindow.FindControl<UIControl_Container>("active_chat_pane", true).Add(activeChatPanel.panel);
	}
#endregion

	public override void  Update()
	{

		base.Update();

		// While the open/close handler is enabled, the active panel is updated and chatPanelOpen
		// is set. Otherwise all three chat-open flags are cleared.
		if (openChatPanelHandler != null && openChatPanelHandler.enabled)
		{
			if (activeChatPanel != null) 
			{ 
				activeChatPanel.Update(); 
			}
        	UIGroupState.chatPanelOpen = true;
		}
		else
		{
			UIGroupState.chatPanelOpen = false;
			UIGroupState.chatPanelOpen_Group = false;
			UIGroupState.chatPanelOpen_Public = false;
		}
		
		// On a kick, the view falls back to the public tab, the group panel is recreated and the
		// group client is reset. The flag is then cleared so this runs once per kick.
		if (UIGroupState.chatPanel_UserKicked)
		{
			HandlePublicButtonPressed();
			if (groupChat != null) { groupChat.Recreate(); }
			DEChatClientManager.groupClient.Reset();
			UIGroupState.chatPanel_UserKicked = false;
		}

	}
}
