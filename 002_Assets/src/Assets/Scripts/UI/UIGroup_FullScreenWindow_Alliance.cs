/*
 * Shows one of three pages in the alliance window, chosen from UIGroupState and the last known
 * home town. The pages are the top alliances, one alliance's members with a join or leave button,
 * and a page to create an alliance. The top-alliance and member pages come from asynchronous
 * server requests. Their callbacks drop any answer that arrives after the page or window has
 * changed. Creating, joining and leaving send a "join_group" command through
 * GameScreen_Town_Home.sendMessageFunc. Only when that command is accepted is the page state reset
 * and the page redrawn.
 */
using System;
using Priralin;
using UnityEngine;

// The alliance window (UIGroupState.allianceWindow): the top alliances, one alliance's members with a join request
// (a RequestToJoin message in that alliance's chat) or leave, or, for a player without an alliance, the page to create one

public class UIGroup_FullScreenWindow_Alliance : UIGroup_FullScreenWindow
{
    public override bool ShouldBeVisible()
    {
        // The shop and any pop-up hide this window without closing it.
        return UIGroupState.allianceWindow && !UIGroupState.popUpWindowOpen &&
               !UIGroupState.shopWindow;
    }

    protected override void CloseButtonClicked()
    {
        base.CloseButtonClicked();
        // The page state is cleared too, so the next opening starts again from the default page.
        UIGroupState.allianceWindow = false;
        UIGroupState.allianceWindowShowTopAlliances = false;
        UIGroupState.allianceWindowShowSpecificAlliance = -1;
    }

    public override void Show()
    {
        base.Show();

        if (window == null)
        {
            DEDebug.LogError("Failed finding window");
            return;
        }

        ShowPage();
    }

    private void ShowPage()
    {
        DEGameState world = Game.lastKnownHomeTown;

        // The checks run in order: the top-alliances flag first, then a chosen alliance id, then
        // the player's own group. A player in no group who picked nothing gets the create page.
        if (UIGroupState.allianceWindowShowTopAlliances)
        {
            ShowTopAlliances();
        }
        else if (UIGroupState.allianceWindowShowSpecificAlliance >= 0)
        {
            ShowAlliance(UIGroupState.allianceWindowShowSpecificAlliance);
        }
        else if (world.groupId >= 0)
        {
            ShowAlliance(world.groupId);
        }
        else
        {
            SetupDataEntryPage("alliance", "enter_alliance_name", "create_alliance", new UIButtonClickHandler_Delegate(CreateButtonClicked));
            // The button sets the flag and redraws, so ShowPage then takes the first branch.
            AddBottomButton("top_alliances_button", Color.green, delegate()
            {
                UIGroupState.allianceWindowShowTopAlliances = true;
                ShowPage();
            });
        }
    }

    private void ShowTopAlliances()
    {
        ResetWindow();
        SetWindowTitleId("top_alliances_button");

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "top_groups");
        request.SetResponseCallback(delegate(DEObjectData responseData)
        {
            DataItemList<GroupSummary> list = DataItemList<GroupSummary>.FromData(responseData);
            // If the window has closed or the user has left this page before the answer arrives,
            // the answer is ignored.
            if (window == null || list == null || !UIGroupState.allianceWindowShowTopAlliances)
            {
                return;
            }

            UIControl_Container container = UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
            container.FindControl<UIControl_Grid>(true).RemoveAll();
            for (int i = 0; i < list.count; i++)
            {
                GroupSummary group = list.GetAt(i);
                UIControl_Container item = UISystem.CreateControl<UIControl_Container>("alliance_item");
                // Positions follow the server's order, starting at 1.
                item.FindControl<UIControl_Label>("position", true).text = (i + 1).ToString();
                item.FindControl<UIControl_Label>("name", true).text = group.name;
                item.FindControl<UIControl_Label>("leaderName", true).text = group.leaderName;
                item.FindControl<UIControl_Label>("totalPoints", true).text = group.totalPoints.ToString();
                // group is declared inside the loop, so each button's handler opens its own
                // alliance.
                item.FindControl<UIControl_Button>("pop_up_button", true).AddHandler(new UIButtonClickHandler_Delegate(delegate()
                {
                    UIGroupState.allianceWindowShowTopAlliances = false;
                    UIGroupState.allianceWindowShowSpecificAlliance = group.id;
                    ShowPage();
                }));
                container.FindControl<UIControl_Grid>(true).Add(item, true);
            }

            window.FindControl<UIControl_Container>("middlesection", true).Add(container, true);
            window.Realign();
        });
        Game.serverConnection.Enqueue(request);

        window.Realign();
    }

    private void ShowAlliance(int groupId)
    {
        ResetWindow();
        SetWindowTitleId("alliance");

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "group_members");
        request.SetInt("groupId", groupId);
        // The window at request time is kept. A response arriving after the window has changed is
        // dropped rather than drawn into the new one.
        UIControl_Container requestWindow = window;
        request.SetResponseCallback(delegate(DEObjectData responseData)
        {
            DataItemList<PlayerSummary> members = DataItemList<PlayerSummary>.FromData(responseData);
            // An empty member list draws nothing, because the title comes from the first member.
            if (window != requestWindow || members == null || members.count == 0)
            {
                return;
            }

            string groupName = members.GetAt(0).groupName;
            SetWindowTitle(groupName);
            window.FindControl<UIControl_Container>("middlesection", true).Add(UIGroup_FullScreenWindow_Leaderboard.CreateLeaderboardControls(members), true);

            DEGameState world = Game.lastKnownHomeTown;
            // A player in no group gets a join button and a member of this group gets a leave
            // button. A player in another group gets no button.
            if (world.groupId < 0)
            {
                AddBottomButton("join_alliance", Color.green, delegate()
                {
                    SendJoinRequest(groupId, groupName);
                });
            }
            else if (world.groupId == groupId)
            {
                AddBottomButton("leave_alliance", Color.red, delegate()
                {
                    PopupWindows.DisplayConfirmPopUp(UIText.Get("leave_alliance"), UIText.Get("leave_alliance_confirm", groupName), delegate()
                    {
                        // Leaving is a join_group command with groupId -1 and no name.
                        SendJoinGroupMessage(-1, null, PlayerSummary.GroupStatus.Member);
                    });
                });
            }
            window.Realign();
        });
        Game.serverConnection.Enqueue(request);

        window.Realign();
    }

    private void AddBottomButton(string textId, Color color, UIButtonClickHandler_Delegate.OnClickHandlerDelegate onClick)
    {
        UIControl_Container button = CreateBottomButton(UIText.Get(textId), color, "centre");
        button.FindControl<UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(onClick));
        window.FindControl<UIControl_Container>("bottomsection", true).Add(button, true);
    }

    private void CreateButtonClicked()
    {
        string groupName = window.FindControl<UIControl_Label>("input", true).text;
        // The name must have at least two characters after trimming and at most 20 before
        // trimming, so surrounding spaces count toward 20. For example, "  a " trims to "a" and is
        // rejected.
        if (groupName == null || groupName.Trim().Length < 2 || groupName.Length > 20)
        {
            UserMessages.ReportId("invalid_name");
            return;
        }
        groupName = groupName.Trim();

        int silver;
        int silverStorage;
        // silver is the town's total across its storages, which is checked here before the server
        // is asked at all.
        Game.lastKnownHomeTown.CalcTotalCurrency(DECurrencyType.Currency0, out silver, out silverStorage);
        if (silver < DEObject_Embassy.requiredCurrency)
        {
            UserMessages.Report(UIText.Get("cost_create_alliance", DEObject_Embassy.requiredCurrency.ToString()));
            return;
        }

        DEServerRequest request = new DEServerRequest();
        request.SetString("action", "create_group");
        request.SetString("groupName", groupName);
        request.SetResponseCallback(delegate(DEObjectData responseData)
        {
            // A missing or negative groupId means the server did not create the group, which is
            // reported as the name being taken.
            if (responseData == null || responseData.GetInt("groupId", -1) < 0)
            {
                UserMessages.ReportId("alliance_name_taken");
                return;
            }
            // The creation cost is deducted only after the server has confirmed the group. The
            // player then joins it as Leader.
            Game.lastKnownHomeTown.RetrieveFirst<DEObject_Embassy>().DeductCurrencyForGroupCreation();
            SendJoinGroupMessage(responseData.GetInt("groupId"), groupName, PlayerSummary.GroupStatus.Leader);
            AudioManager.Play("ui_created_alliance");
        });
        // Pending town edits are sent ahead of the create request.
        GameScreen_Town_Home.messageQueue.Flush();
        Game.serverConnection.Enqueue(request);
    }

    // asks the group's members, in their chat, to let the player in; one of them answers with a RequestToJoinUpdate
    private void SendJoinRequest(int groupId, string groupName)
    {
        DEGameState world = Game.lastKnownHomeTown;
        DEObjectData requestData = new DEObjectData();
        // Random.Range with ints excludes the upper bound, so the id lies between 1 and
        // int.MaxValue - 1.
        requestData.SetInt("joinRequestId", UnityEngine.Random.Range(1, int.MaxValue));
        DEChatClientManager.groupClient.SendMessage(DEChatMessage.Create(world.playerName, null, requestData, world.worldId, groupId, groupName, world.totalPoints, DE.serverNow, DEChatMessage.ChatMessageType.RequestToJoin, world.groupStatus, world.shieldExpiresOn));
        UserMessages.ReportId("request_to_join_sent");
    }

    // joins the group, or leaves the current one when groupId is -1
    private void SendJoinGroupMessage(int groupId, string groupName, PlayerSummary.GroupStatus groupStatus)
    {
        DEObjectData message = new DEObjectData();
        message.SetString("id", "join_group");
        message.SetInt("groupId", groupId);
        message.SetString("groupName", groupName);
        message.SetInt("groupStatus", (int)groupStatus);

        // The change is applied locally and flushed to the server at once. The page state is reset
        // only when the command is accepted while the home screen is active.
        if (GameScreen_Town_Home.sendMessageFunc != null && GameScreen_Town_Home.sendMessageFunc(message, true))
        {
            UIGroupState.allianceWindowShowTopAlliances = false;
            UIGroupState.allianceWindowShowSpecificAlliance = -1;
            // The group chat client is reset because the player's group has changed.
            DEChatClientManager.groupClient.Reset();
            if (window != null)
            {
                ShowPage();
            }
        }
    }
}
