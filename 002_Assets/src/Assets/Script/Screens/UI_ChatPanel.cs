/*
 * Builds and refreshes one chat panel for either the public or the group chat client, picked by
 * the constructor flag. Recreate makes a new panel control and wires its text input to send
 * messages as the home town's player. Update rebuilds the message grid only when the client's
 * count or last message changed. Each message becomes an item built from one of two templates.
 * Troop requests, join requests and shared replays may get an action button; when no action
 * applies, the button is removed from the item.
 */
using System;
using UnityEngine;
using Priralin;

// One chat channel (public or group) of the chat window: the latest messages of its DEChatClient and a text box to send new ones

public class UI_ChatPanel
{
	const int maxMessagesShown = 30;
	const int maxMessageLength = 120;

	bool							isPublic;
	public UIControl_Container		panel;
	/// <summary>
	/// Set to -1 with no last message, so the first Update after Recreate rebuilds the list.
	/// </summary>
	int								shownMessageCount;
	DEChatMessage					shownLastMessage;

	public				UI_ChatPanel		(bool isPublic)
	{
		this.isPublic = isPublic;
		Recreate();
	}

	/// <summary>
	/// This is read on every use, so the panel follows whichever client the manager holds at that
	/// moment.
	/// </summary>
	DEChatClient		client
	{
		get { return isPublic ? DEChatClientManager.publicClient : DEChatClientManager.groupClient; }
	}

	public		void	Recreate			()
	{
		panel = UISystem.CreateControl<UIControl_Container>("chat_panel");
		// Resetting the shown state makes the new, empty panel fill on the next Update.
		shownMessageCount = -1;
		shownLastMessage = null;

		UIControl_Button inputButton = panel.FindControl<UIControl_Container>("chat_input", true).FindControl<UIControl_Button>(true);
		UIHandler_TextInput textInput = inputButton.FindHandler<UIHandler_TextInput>();
		textInput.maxLength = maxMessageLength;
		textInput.inputCompleteCallback = delegate(string text)
		{
			client.SendTextMessage(Game.lastKnownHomeTown.playerName, text);
			inputButton.FindControl<UIControl_Label>("input", true).text = string.Empty;
		};
	}

	public		void	Update				()
	{
		// Both flags are set on every Update, so the panel updated last decides which one reads as
		// open.
		UIGroupState.chatPanelOpen_Public = isPublic;
		UIGroupState.chatPanelOpen_Group = !isPublic;

		// Checking the last message as well catches new content even when the count stays the
		// same.
		if (client.messageCount != shownMessageCount || client.lastMessage != shownLastMessage)
		{
			ShowMessages();
		}
	}

	void				ShowMessages		()
	{
		UIControl_Grid grid = panel.FindControl<UIControl_Grid>("messages", true);
		grid.RemoveAll();

		int count = client.messageCount;
		// Only the newest 30 are shown: with 45 messages, i runs from 15 to 44; with 10 messages,
		// from 0 to 9.
		for (int i = Math.Max(0, count - maxMessagesShown); i < count; i++)
		{
			// GetMessage's second argument is true only for the newest message.
			grid.Add(CreateMessageItem(client.GetMessage(i, i == count - 1)), false);
		}

		shownMessageCount = count;
		shownLastMessage = client.lastMessage;
		panel.Realign();
	}

	UIControl_Container	CreateMessageItem	(DEChatMessage m)
	{
		bool isTroopRequest = m.chatMessageType == DEChatMessage.ChatMessageType.TroopRequest;
		UIControl_Container item = UISystem.CreateControl<UIControl_Container>(isTroopRequest ? "chat_troop_request_item" : "chat_message_item");

		string name = m.playerName;
		if (isPublic && !string.IsNullOrEmpty(m.groupName))
		{
			// In the public channel the group name follows the player's name, wrapped in #RRGGBBAA
			// colour codes; the second code sets white again for the rest of the text.
			name += " #AAAAAAFF[" + m.groupName + "]#FFFFFFFF";
		}
		item.FindControl<UIControl_Label>("playerName", true).text = name;
		UIControl_Button popUpButton = item.FindControl<UIControl_Button>("pop_up_button", true);
		// The player menu is only added for messages from other worlds, not the viewer's own.
		if (popUpButton != null && m.gameStateId != Game.lastKnownHomeTown.worldId)
		{
			popUpButton.AddHandler(new UIButtonClickHandler_Delegate(delegate()
			{
				PopUpMenuBuilder builder = PopUpMenuBuilder.CreateBuilderWithPlayerOptions(m.playerName, m.gameStateId, m.groupId, m.totalPoints);
				// Adds a red mute entry to the standard player options.
				builder.AddButton(UIText.Get("mute"), (UIControl c) => client.MutePlayer(m.gameStateId), Color.red);
				builder.Display();
			}));
		}
		item.FindControl<UIControl_Label>("time", true).text = UIText.Get("time_ago", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(DE.serverNow.Subtract(m.timeStamp), true));

		UIControl_Label message = item.FindControl<UIControl_Label>("message", true);
		UIControl_Container actionButton = item.FindControl<UIControl_Container>("action_button", true);
		message.text = m.messageText;

		if (isTroopRequest)
		{
			AddUpdateScrollbarHandlers(item, m.troopRequestData);
			// The viewer's own troop request gets no button and falls through to the removal at
			// the end.
			if (m.gameStateId != Game.lastKnownHomeTown.worldId)
			{
				SetActionButton(actionButton, "request_troops_dispatch_troops", delegate
				{
					PopupWindows.DisplayDonateTroopsPopUp(m.playerName, m.troopRequestData);
				});
				return item;
			}
		}
		else if (m.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoin || m.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate)
		{
			// An update message always counts as accepted; a plain request reads its "accepted"
			// flag.
			bool accepted = m.chatMessageType == DEChatMessage.ChatMessageType.RequestToJoinUpdate || m.messageData.GetBool("accepted");
			message.text = accepted ? UIText.Get("accepted") : UIText.Get("request_to_join", m.groupName);
			// Only players ranked above Member in their group get the accept button.
			if (!accepted && Game.lastKnownHomeTown.groupStatus > PlayerSummary.GroupStatus.Member)
			{
				SetActionButton(actionButton, "accept", delegate
				{
					DEGameState world = Game.lastKnownHomeTown;
					DEObjectData answer = new DEObjectData();
					answer.SetInt("joinRequestId", m.messageData.GetInt("joinRequestId"));
					answer.SetInt("gameStateIdA", m.gameStateId);
					answer.SetBool("accepted", true);
					// Replacing messageData marks this message accepted, so a later rebuild shows
					// it as accepted with no button.
					m.messageData = answer;
					client.SendMessage(DEChatMessage.Create(world.playerName, null, answer, world.worldId, world.groupId, world.groupName, world.totalPoints, DE.serverNow, DEChatMessage.ChatMessageType.RequestToJoinUpdate, world.groupStatus, world.shieldExpiresOn));
				});
				return item;
			}
		}
		else if (m.chatMessageType == DEChatMessage.ChatMessageType.ReplayShare)
		{
			DEBattleSummary summary = DEBattleSummary.FromData(m.messageData);
			if (summary != null)
			{
				// A readable summary replaces the message text with the two players' names.
				message.text = summary.attackerName + " vs " + summary.defenderName;
				SetActionButton(actionButton, "replay", delegate
				{
					GameScreen_Town_Battle_Replay.GoTo(summary.id);
				});
				return item;
			}
		}

		// Every branch that sets up a button returns early, so only items without an action reach
		// this line.
		actionButton.RemoveFromTree();
		return item;
	}

	static void			SetActionButton		(UIControl_Container button, string textId, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onClick)
	{
		button.SetTextInChildLabels(UIText.Get(textId));
		button.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(onClick));
	}

	// Keeps the troop request's bar ("progressBar_inner") and count label ("troops_text") showing the troops donated so far
	public static void	AddUpdateScrollbarHandlers(UIControl_Container container, DETroopRequestData requestData)
	{
		UIControl_Sprite bar = container.FindControl<UIControl_Sprite>("progressBar_inner", true);
		UIControl_Label label = container.FindControl<UIControl_Label>("troops_text", true);

		container.AddHandler(new UIControlHandler_Delegate(delegate(UIControl owner)
		{
			// Capacity is troops donated plus space left. For example, 6 donated and 14 left shows
			// "6/20" and a progress of 0.3. A capacity of 0 shows the bar full.
			int capacity = requestData.totalTroopsDonated + requestData.housingSpaceLeft;
			if (bar != null)
			{
				RenderObject_ProgressBar.SetProgressBarProgress(capacity > 0 ? (float)requestData.totalTroopsDonated / capacity : 1f, bar);
			}
			string text = requestData.totalTroopsDonated + "/" + capacity;
			// The label is written only when its text has changed.
			if (label != null && label.text != text)
			{
				label.text = text;
			}
			return true;
		}, null));
	}
}
