/*
 * Unit selection bar for an attack. The available units come from the attack screen, and a click
 * stores the chosen UnitQuantity as the screen's selectedUnitType. The bar hides once the battle
 * ends or a retreat starts.
 */
using UnityEngine;
using System.Collections.Generic;
using Priralin;

//Displays the list of units available to attack with

public class UIGroup_BattleUnitsPanel : UIGroup_UnitSelectionBar
{
	/// <summary>
	/// This initializer runs when the group is constructed, so an attack screen must already be
	/// current at that point.
	/// </summary>
	GameScreen_Town_Battle_Attack			attackScreen = GetScreen<GameScreen_Town_Battle_Attack>();//The parent battle screen
	
	//======================================
	// Setup
	//======================================
	public				UIGroup_BattleUnitsPanel	() : base()
	{
	}
	
	//======================================
	// State
	//======================================
	
	public		override	bool			ShouldBeVisible	()
	{
		return base.ShouldBeVisible() && !UIGroupState.hasBattleEnded && !attackScreen.world.retreatStarted;
	}
	
	//======================================
	// Implementation
	//======================================
	protected	override	Dictionary<string, UnitQuantity>	GetAvailableUnitsList	()
	{
		return GetScreen<GameScreen_Town_Battle_Attack>().availableUnits;
	}
	
	protected	override	void							ClickHandler			(UnitQuantity unitQuantity, UIControl_Container button)
	{
		GetScreen<GameScreen_Town_Battle_Attack>().selectedUnitType = unitQuantity;
	}
}
