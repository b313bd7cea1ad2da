/*
 * Top player statue monument, buildable only from leaderboard position 1, whose shop text adds a
 * short label to the monument text, or builds its own text when the base gives none.
 */
using UnityEngine;
using Priralin;

public class DEObject_TopPlayerStatue : DEObject_Monument {

    public DEObject_TopPlayerStatue() {}

    public override string objectTypeId {
        get { return "topPlayerStatue"; }
    }

    public static string spreadsheetName {
        get { return "Spreadsheets/Structures/TopPlayerStatue"; }
    }

    public override int requiredLeaderboardPosition {
        get { return 1; }
    }

    public override string GetShopWindowText() {
        string subText = base.GetShopWindowText();
        if(subText == null) {
            // At the limit the text names the top-player rule; otherwise it is left empty.
            if(HasMaxQuantityBeenReached()) {
                subText = UIText.Get("available_to_top_player_only");
            } else {
                subText = string.Empty;
            }
        }
        // When DE.isGC is set only the short label is shown.
        subText = UIText.Get("top_player_statue_short") + (DE.isGC ? string.Empty : "\n" + subText); 
        return subText;
    }
}
