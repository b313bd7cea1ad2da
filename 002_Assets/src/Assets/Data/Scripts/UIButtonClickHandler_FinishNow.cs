/*
 * Sends a finishUpgrade request for each currently selected structure and plays the spend sound
 * for each request the send function reports as sent. It also defers an unselect.
 */
using System.Collections.Generic;
using UnityEngine;
using Priralin;

public class UIButtonClickHandler_FinishNow : UIButtonClickHandler
{
	public override void OnClick_Impl()
	{
		List<DEObject_Structure> selections = Input_StructureMovement.GetSelectedStructures();
		
		for (int i = 0; i < selections.Count; i++)
		{
			UIButtonClickHandler_FinishNow.SendFinishUpgradeMessage( selections[i].id );
			Input_StructureMovement.UnselectDeferred();
		}
	}
	
	public static void SendFinishUpgradeMessage( int structureId )
	{
		DEObjectData request = new DEObjectData();
		
		// The request is an id string naming the action plus the target structure's objectId.
		request.SetString( "id", "finishUpgrade" );
		request.SetInt( "objectId", structureId );
		
		bool success = GameScreen_Town_Home.sendMessageFunc( request, false );
		
		if (success)
		{
			AudioManager.Play( "ui_spend_runes" );
		}
	}
}
