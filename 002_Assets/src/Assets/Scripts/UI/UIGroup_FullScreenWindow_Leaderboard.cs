/*
 * Displays a leaderboard of players as ranked rows inside a full-screen window, with a bottom
 * button that switches to the top alliances view. The data is requested when the window object is
 * constructed; it is drawn by Show if Leaderboard.Get() already holds a list, or by
 * ReceivedLeaderboard when the request completes while a window exists. CreateLeaderboardControls
 * is static and returns a filled scrolling panel without attaching it, so rows can be built
 * without an instance.
 */
using System;
using Priralin;
using UnityEngine;

public class UIGroup_FullScreenWindow_Leaderboard : UIGroup_FullScreenWindow
{
    public UIGroup_FullScreenWindow_Leaderboard()
    {
        Leaderboard.Request(ReceivedLeaderboard);
    }

    protected override void CloseButtonClicked()
    {
        base.CloseButtonClicked();
        UIGroupState.leaderboardWindow = false;
    }

    public override bool ShouldBeVisible()
    {
        // Unlike the battle log, this window stays visible while the chat panel or alliance window
        // flags are set.
        return UIGroupState.leaderboardWindow && !UIGroupState.popUpWindowOpen &&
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


        SetWindowTitleId("top_players");
        if (Leaderboard.Get() != null)
        {
            AddLeaderboardControls(window, Leaderboard.Get());
        }

        AddTopAlliancesButton();

        window.Realign();
    }

    public void ReceivedLeaderboard(DataItemList<PlayerSummary> leaderboard)
    {
        if (window == null || leaderboard == null) return;

        AddLeaderboardControls(window, leaderboard);
    }

    /// <summary>
    /// Appends the built panel to the middle section without clearing it first, then realigns the
    /// window.
    /// </summary>
    public static void AddLeaderboardControls(Priralin.UIControl_Container window, DataItemList<PlayerSummary> list)
    {
        if (window == null || list == null) return;

        Priralin.UIControl_Container container = CreateLeaderboardControls(list);

        window.FindControl<UIControl_Container>("middlesection", true).Add(container, true);

        window.Realign();
    }

    public static Priralin.UIControl_Container CreateLeaderboardControls(DataItemList<PlayerSummary> list)
    {
        Priralin.UIControl_Container container =
            Priralin.UISystem.CreateControl<UIControl_Container>("central_scrolling_panel");
        // Clears any rows the template panel carries before the list's rows are added.
        container.FindControl<UIControl_Grid>(true).RemoveAll();

        for (int i = 0; i < list.count; i++)
        {
            var player = list.GetAt(i);

            UIControl_Container item = UISystem.CreateControl<UIControl_Container>("leaderboard_item");

            // Ranks are 1-based in list order, so the list is taken as already sorted.
            item.FindControl<UIControl_Label>("position", true).text = (i + 1).ToString();

            // Rows below third place get half-intensity white; multiplying a Color also scales its
            // alpha, so white * 0.5 gives (0.5, 0.5, 0.5, 0.5) until alpha is reset to 1.
            Color colour = Color.white*0.5f;
            string medalTexture = null;
            if (i == 0)
            {
                medalTexture = ("icon_medal_1st");
                colour = Color.yellow;
            }
            else if (i == 1)
            {
                medalTexture = ("icon_medal_2nd");
                colour = Color.white;
            }
            else if (i == 2)
            {
                medalTexture = ("icon_medal_3rd");
                colour = new Color(1, 0.7548387f, 0.2f, 1)*0.7f;
            }

            // Only the first three rows keep a medal sprite; every other row has the medal control
            // removed.
            if (medalTexture != null)
                item.FindControl<UIControl_Sprite>("medal", true).MakeInfoUnique().spriteId = medalTexture;
            else
                item.FindControl<UIControl_Sprite>("medal", true).RemoveFromTree();

            colour.a = 1;
            
            item.FindControl<Priralin.UIControl_NineSlice>("background", true).MakeInfoUnique().SetColor(colour);
            item.FindControl<UIControl_Label>("totalPoints", true).text = player.totalPoints.ToString();
            // A missing name or one shorter than 2 characters shows "(no name set)".
            item.FindControl<UIControl_Label>("playerName", true).text = player.playerName == null || player.playerName.Length < 2
                ? "(no name set)"
                : player.playerName;
            // The group name is blanked while the alliance window flag is set, when there is no
            // group name, or when the player name would show as unset.
            item.FindControl<UIControl_Label>("groupName", true).text = UIGroupState.allianceWindow || player.groupName == null || player.playerName == null || player.playerName.Length < 2 ? String.Empty : player.groupName;


            item.FindControl<Priralin.UIControl_Button>("pop_up_button", true).AddHandler(new UIButtonClickHandler_Delegate(() =>
            {
                // The lambda captures this iteration's player, so each row opens options for its
                // own entry.
                PopUpMenuBuilder.DisplayPlayerOptionsPopUp(player.playerName, player.id, player.groupId, player.totalPoints);
            }));

            container.FindControl<UIControl_Grid>(true).Add(item, true);


        }

        return container;
    }

    private void AddTopAlliancesButton()
    {
        UIControl_Container button = CreateBottomButton(UIText.Get("top_alliances_button"), Color.green, "centre");

        button.FindControl<Priralin.UIControl_Button>(true).AddHandler(new UIButtonClickHandler_Delegate(() =>
        {
            // The alliance window flags are raised and the leaderboard flag cleared before
            // closing, so the alliance window can take over on its first visibility check.
            UIGroupState.allianceWindow = true;
            UIGroupState.allianceWindowShowTopAlliances = true;
			UIGroupState.leaderboardWindow = false;
            CloseWindow();
		}));

		window.FindControl<UIControl_Container>("bottomsection", true).Add(button, true);
	}
}
