using UnityEngine;
using Priralin;
//Allows the user to switch different UIGroup states

static public class UIGroupState
{
		public static bool allianceWindow;//Whether or not the user is on a alliance window
		public static bool allianceWindowShowTopAlliances;//Whether or not the user is on a top alliance alliance window
		public static int allianceWindowShowSpecificAlliance;//The specific alliance window currently active
		public static bool battleLog;//Whether or not the user is on a battle log screen
		public static bool chatPanelOpen;//Whether or not the user is hiding/opening a chat panel
		public static bool chatPanelOpen_Public;//Whether or not the user is on a public chat panel
		public static bool chatPanelOpen_Group;//Whether or not the user is on a group chat panel
		public static bool chatPanel_UserKicked;//Whether or not the user has been kicked from a chat panel
		public static bool chatWindowForceClose;//If or when to force a chat window to shut down
		public static bool fullScreenWindowOpen;//Whether or not the user is on a full screen window
		public static bool fullScreenUIOpen
		{
			get { return fullScreenWindowOpen || popUpWindowOpen || missionsScreen; }
		}
		public static bool leaderboardWindow;//Whether or not the user is on a leaderboard window
		public static bool popUpWindowOpen;//Whether or not the user is on a pop-up window
		public static bool researchWindow;//Whether or not the user is on a research window
		public static bool shopWindow;//Whether or not the user is on a shop window
		public static bool shopWindowGoToRunes;//Whether or not the user is on a rune-shop window
		public static bool shopWindowGoToProtection;//Whether or not the user is on a protection-shop window
		public static bool trainWindow;//Whether or not the user is on a train window
		
		public static bool populateBuildingPanelOpen;//Whether or not the populate building panel is open

		public static int structureOptionsPanelButtonCount;//The number of buttons in the structure options panel

		public static bool hasBattleEnded = false;
		public static bool willRestart = false;
		public static bool missionsScreen;//Whether or not the user is on a missions window

		public static bool allowLeftPanel;

		public static bool allowRightPanel;

		public static bool allowPlayerInfo;

		public static bool allowUserMapControl;

		public static bool allowOptionsBar;

		/// <summary>
		/// Resets the state
		/// </summary>
		public static void Reset()
		{

		allianceWindow = false;
		allianceWindowShowTopAlliances = false;
		allianceWindowShowSpecificAlliance = -1;
		battleLog = false;
		chatPanelOpen = false;
		chatPanelOpen_Public = false;
		chatPanelOpen_Group = false;
		chatPanel_UserKicked = false;
		chatWindowForceClose = true;
		fullScreenWindowOpen = false;
		leaderboardWindow = false;
		popUpWindowOpen = false;
		researchWindow = false;
		shopWindow = false;
		shopWindowGoToRunes = false;
		shopWindowGoToProtection = false;
		trainWindow = false;
		populateBuildingPanelOpen = false;
		structureOptionsPanelButtonCount = 0;
		hasBattleEnded = false;
		willRestart = false;
		missionsScreen = false;
		allowLeftPanel = true;
		allowRightPanel = true;
		allowPlayerInfo = true;
		allowUserMapControl = true;
		allowOptionsBar = true;
	}
}
