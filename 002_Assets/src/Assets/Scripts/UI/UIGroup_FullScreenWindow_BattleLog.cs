/*
 * Builds and keeps current the full-screen battle log, with one row per battle summary from
 * BattleLog.Get(). Show fills the window once, and Update rebuilds every row whenever the list's
 * count no longer matches shownResults. Each row is oriented from the player's side: whether the
 * battle was outgoing decides the points, names, icon and which buttons survive. Row buttons lead
 * to the replay screen, a share pop-up that posts to public or group chat through ShareReplay, a
 * revenge attack, or the other player's options pop-up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGroup_FullScreenWindow_BattleLog : UIGroup_FullScreenWindow
{
    /// <summary>
    /// Count of summaries in the last build. It starts at -1 so the first Update after showing sees
    /// a mismatch even for an empty list, and it becomes 0 when the list is null.
    /// </summary>
    private int shownResults = -1;

	protected override void CloseButtonClicked()
	{
		base.CloseButtonClicked();
		UIGroupState.battleLog = false;
	}
	
	public override bool ShouldBeVisible()
	{
        // The log only shows while its own flag is set and none of the alliance, pop-up, chat,
        // leaderboard or shop windows is open.
        return UIGroupState.battleLog
               && !UIGroupState.allianceWindow
               && !UIGroupState.popUpWindowOpen
               && !UIGroupState.chatPanelOpen && 
               !UIGroupState.leaderboardWindow && 
               !UIGroupState.shopWindow;
	}
	
	public override void Show()
	{
		base.Show();
		
		if (window == null)
		{
			DEDebug.LogError("Failed finding window");
			return;
		}
        
		SetWindowTitleId("battle_log");
        AddBattleLogControls(BattleLog.Get());
        
		window.Realign();
	}

    public override void Update()
    {
        base.Update();

        // A rebuild only follows a change in count: a summary replaced in place without changing
        // the count leaves the old rows on screen.
        if (IsVisible() && BattleLog.Get() != null && BattleLog.Get().count != shownResults)
            AddBattleLogControls(BattleLog.Get());
    }

    private void AddBattleLogControls(DEBattleSummaryList list)
    {
        if (window == null)
            return;

        // A fresh scrolling panel is made on every call and replaces whatever the middle section
        // held, so rebuilding never stacks old rows under new ones.
        Priralin.UIControl_Container container =
            Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("central_scrolling_panel");
        
        window.FindControl<Priralin.UIControl_Container>("middlesection", true).RemoveAll();
        window.FindControl<Priralin.UIControl_Container>("middlesection", true).Add(container, true);

        for (int i = 0; list != null && i < list.count; i++)
        {
            DEBattleSummary summary = list.GetAt(i);
            Priralin.UIControl_Container item = Priralin.UISystem.CreateControl<Priralin.UIControl_Container>("battle_log_item");
         
            // The battle is outgoing when the attacker is the town id stored in PlayerPrefs; with
            // no stored id the default -1 is compared.
            bool outgoing = summary.attackerId == PlayerPrefs.GetInt("HomeTownID", -1);
            int pointChange = outgoing ? summary.attackersPointChange : summary.defendersPointChange;
            // Positive changes get an explicit plus sign, while negatives carry their own minus:
            // 15 shows "+15", -7 shows "-7" and 0 shows "0".
            item.FindControl<Priralin.UIControl_Label>("totalPoints", true).text = (pointChange > 0 ? "+" : String.Empty) + pointChange;
            
            item.FindControl<Priralin.UIControl_Sprite>("battleDirection", true).MakeInfoUnique().spriteId = outgoing ? "icon_battleoutgoing" : "icon_battleincoming";
            item.FindControl<Priralin.UIControl_Label>("playerName", true).text = outgoing ? summary.defenderName : summary.attackerName;
            item.FindControl<Priralin.UIControl_Label>("battleTime", true)
                .AddHandler(new UIControlHandler_Delegate((Priralin.UIControl c) =>
                {
                    Priralin.UIControl_Label label = (Priralin.UIControl_Label) c;
                    // Elapsed time is measured against server time, not the local clock; a command
                    // time in the future gives a negative span and an empty label.
                    TimeSpan elapsed = DE.serverNow.Subtract(summary.lastCommandTime);
                    label.text = elapsed.TotalMinutes < 0 ? String.Empty : Priralin.UIText.Get("time_ago", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(elapsed, true));

                    // The handler yields true only while the battle is between 0 and 12 hours old.
                    return elapsed.TotalMinutes >= 0 && elapsed.TotalHours <= 12;
                }));
            item.FindControl<Priralin.UIControl_Label>("groupName", true).text = outgoing ? summary.defenderGroupName : summary.attackerGroupName;
            item.FindControl<Priralin.UIControl_Label>("currencyA", true).text = summary.currencyATaken.ToString();
            item.FindControl<Priralin.UIControl_Label>("currencyB", true).text = summary.currencyBTaken.ToString();

            if (summary.replayAvailable)
            {
                item.FindControl<Priralin.UIControl_Container>("replay_button", true)
                    .FindControl<Priralin.UIControl_Button>(true).AddHandler(
                    new UIButtonClickHandler_Delegate(() => GameScreen_Town_Battle_Replay.GoTo(summary.id)));
                item.FindControl<Priralin.UIControl_Container>("sharereplay_button", true)
                    .FindControl<Priralin.UIControl_Button>(true).AddHandler(
                    new UIButtonClickHandler_Delegate(() =>
                    {
                        PopUpMenuBuilder popUpBuilder = new PopUpMenuBuilder();
                        popUpBuilder.AddButton(
                            Priralin.UIText.Get("public_chat"),
                            (Priralin.UIControl c1) => ShareReplay(summary, false), Color.green);

                        // The group chat option is offered only when the current town's group id
                        // is 0 or more.
                        if ((Game.currentScreen as GameScreen_Town).world.groupId >= 0)
                        {
                            popUpBuilder.AddButton(
                                Priralin.UIText.Get("group_chat"),
                                (Priralin.UIControl c1) => ShareReplay(summary, true), Color.blue);
                        }

                        // Mouse y counts up from the bottom of the screen, so it is flipped to
                        // count down from the top, then moved 25 pixels up and left: the mouse at
                        // (300, 100) on an 800-pixel-high screen gives (275, 675).
                        Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y) -
                                           Vector2.one * 25;

                        Game.uiDrawCall.Add(popUpBuilder.Build(position, 20, -85), true);
                    }));
                item.FindControl<Priralin.UIControl_Container>("sharereplay_button", true)
                    .FindControl<Priralin.UIControl_NineSlice>("button_background", true).MakeInfoUnique()
                    .SetColor(Color.blue);
            }
            else
            {
                item.FindControl<Priralin.UIControl_Container>("replay_button", true).RemoveFromTree();
                item.FindControl<Priralin.UIControl_Container>("sharereplay_button", true).RemoveFromTree();
            }

            // Revenge is offered only for battles where someone else attacked this world and
            // revenge has not been taken yet.
            if (summary.attackerId == (Game.currentScreen as GameScreen_Town_Home).world.worldId || summary.revengeTaken)
            {
                item.FindControl<Priralin.UIControl_Container>("revenge_button", true).RemoveFromTree();
            }
            else
            {
                item.FindControl<Priralin.UIControl_Container>("revenge_button", true)
                    .FindControl<Priralin.UIControl_Button>(true).AddHandler(
                    new UIButtonClickHandler_Delegate(() =>
                    {
                        if (GameScreen_Town_Battle_Attack.AttackValidationWithMessages(
                            (Game.currentScreen as GameScreen_Town).world))
                        {
                            // The flag is set before leaving for the attack screen, so the revenge
                            // button disappears when the log is next rebuilt.
                            summary.revengeTaken = true;
                            GameScreen_Town_Battle_Attack.GoTo(summary.attackerId, summary.id, summary.attackerName);
                        }
                    }));
                item.FindControl<Priralin.UIControl_Container>("revenge_button", true)
                    .FindControl<Priralin.UIControl_NineSlice>("button_background", true).MakeInfoUnique()
                    .SetColor(Color.red);
            }

            // The enemy is the defender when this world attacked and the attacker otherwise; an id
            // of -1 removes the clickable area for player options.
            var enemyId = summary.attackerId ==
                         (Game.currentScreen as GameScreen_Town_Home).world.worldId
                ? summary.defenderId
                : summary.attackerId;

            if (enemyId == -1)
            {
                item.FindControl<Priralin.UIControl_Container>("invisible_button", true).RemoveFromTree();
            }
            else
            {
                item.FindControl<Priralin.UIControl_Container>("invisible_button", true)
                    .FindControl<Priralin.UIControl_Button>(true).AddHandler(
                    new UIControlHandler_Delegate(null, c =>
                    {
                        // The options pop-up targets the other side of the battle, chosen by the
                        // same outgoing test as the rest of the row.
                        if (outgoing)
                            PopUpMenuBuilder.DisplayPlayerOptionsPopUp(summary.defenderName,
                                summary.defenderId, summary.defenderGroupId, summary.defenderTotalPoints);
                        else
                            PopUpMenuBuilder.DisplayPlayerOptionsPopUp(summary.attackerName,
                                summary.attackerId, summary.attackerGroupId, summary.attackerTotalPoints);
                    }));

            }

            // Each draw call gets its own info before the clipping material is set, and this runs
            // after the unneeded buttons have been removed from the row.
            List<Priralin.UIControl_DrawCall> drawCalls = item.FindControls<Priralin.UIControl_DrawCall>(null, true);
            for (int d = 0; d < drawCalls.Count; d++)
            {
                drawCalls[d].MakeInfoUnique();
                drawCalls[d].info.materialPath = "Atlases/UI/UI0AtlasMaterialClipping";
                drawCalls[d].info.enableClipping = true;
            }

            container.FindControl<Priralin.UIControl_Grid>(true)
                .Add(item, true);
        }

        window.Realign();

        shownResults = list == null ? 0 : list.count;
    }

    private void ShareReplay(DEBattleSummary summary, bool withGroup)
    {
        // The key ends in the bool's text ("True" or "False"), so group and public sharing each
        // keep their own cooldown.
        string lastShareString = PlayerPrefs.GetString("lastReplaySharedDate" + withGroup, null);

        DateTime lastSharedDate;
        // A stored date that is missing or does not parse applies no cooldown.
        if (lastShareString != null && DateTime.TryParse(lastShareString, out lastSharedDate))
        {
            var elapsedTime = DE.serverNow.Subtract(lastSharedDate);
            if (elapsedTime.TotalMinutes < 20)
            {
                // The message shows the time still left in the 20-minute cooldown: a share 8
                // minutes ago reports 12 minutes.
                elapsedTime = new TimeSpan(0, minutes: 20, seconds: 0).Subtract(elapsedTime);
                UserMessages.Report(
                    Priralin.UIText.Get("share_again_in", RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(elapsedTime, true)));
                return;
            }
        }

        DEGameState playerState = Game.lastKnownHomeTown;
        // The chat message carries the summary's data together with the sender details taken from
        // the last known home town state.
        DEChatMessage chatMessage = DEChatMessage.Create(playerState.playerName, "replay share", summary.ToData(),
            playerState.worldId, playerState.groupId, playerState.groupName, playerState.totalPoints, DE.serverNow,
            DEChatMessage.ChatMessageType.ReplayShare, playerState.groupStatus, playerState.shieldExpiresOn);
        
        if (withGroup)
        {
            DEChatClientManager.groupClient.SendMessage(chatMessage);
            UserMessages.ReportId("replay_shared_with_group");
        }
        else
        {
            DEChatClientManager.publicClient.SendMessage(chatMessage);
            UserMessages.ReportId("replay_shared_global_chat");
        }

        // The share time is stored with DateTime.ToString and read back with DateTime.TryParse,
        // both in the current culture.
        PlayerPrefs.SetString("lastReplaySharedDate" + withGroup, DE.serverNow.ToString());
    }
}
