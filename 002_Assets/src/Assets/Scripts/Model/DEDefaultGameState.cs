using UnityEngine;

/// <summary>
/// The town a new player starts with: a high command and a builder's hutch, some currency and crystals.
/// </summary>
public static class DEDefaultGameState {
	const int startingCurrency = 1000;
	const int startingRunes = 500;

	public static DEGameState Create() {
		DEGameState world = new DEGameState();
		AddStructure( world, "highCommand", new Vector2( 25, 25 ) );
		AddStructure( world, "hutch", new Vector2( 20, 25 ) );
		world.ProcessAddAndRemoveLists();

		world.DepositCurrency( DECurrencyType.Currency0, startingCurrency );
		world.DepositCurrency( DECurrencyType.LifeForce, startingCurrency );
		world.GiveRunes( startingRunes );
		return world;
	}

	static void AddStructure( DEGameState world, string objectTypeId, Vector2 position ) {
		DEObject_Structure structure = DEObjectFactory.Create<DEObject_Structure>( objectTypeId );
		structure.world = world;
		structure.SetPosition( position );
		structure.AlignToGrid();
		structure.level = 1;
		structure.RestoreHitpoints();
		structure.id = world.NextFixedObjectId();
		world.AddObject( structure );
	}
}
