/*
 * Asks the player to confirm paying for the next level of the first selected structure. The
 * confirmed action sends an upgrade request, plays the structure's upgrade sound on success and
 * optionally unselects it.
 */
using UnityEngine;

public class UIButtonClickHandler_Upgrade : UIButtonClickHandler
{
	bool unselectStructureWhenClicked = false;
	
	public UIButtonClickHandler_Upgrade( bool unselectStructureWhenClicked	= false )
	{
		this.unselectStructureWhenClicked	= unselectStructureWhenClicked;
	}
	
	public override void OnClick_Impl()
	{
		DEObject_Structure upgradingStructure = Input_StructureMovement.GetSelectedStructures()[0];
		if (upgradingStructure == null) return;

		upgradingStructure.level++; //force obtaining level+1
		string unusedUnit;
		int cost;
		DECurrencyType currencyType;
		// Only the cost and currency type are used; the unit output is discarded.
		DEObject.GetCurrencyAmountTypeAndIcon( upgradingStructure, out cost, out unusedUnit, out currencyType );
		upgradingStructure.level--; //restore the actual level
	
		PopupWindows.DoActionWithCurrencyOffer( Game.lastKnownHomeTown, DECurrencyAmount.Create( currencyType, cost ), new PopupWindows.ActionDelegate( () =>
		{
		
			DEObjectData request	= new DEObjectData();
		
			request.SetString( "id", "upgrade" );
			// The selection is read again when the popup action runs, so the request targets
			// whichever structure is first selected at that moment.
			request.SetInt( "objectId", Input_StructureMovement.GetSelectedStructures()[0].id );
		
			bool success = GameScreen_Town_Home.sendMessageFunc( request, false );
		
			if (success)
			{
				AudioManager.Play( Input_StructureMovement.GetSelectedStructures()[0].spreadsheet.upgradeAudioId, Input_StructureMovement.GetSelectedStructures()[0] );
			}
			
			if( unselectStructureWhenClicked )
			{
				Input_StructureMovement.UnselectDeferred();
			}
		
		}
		) );
	}
}
