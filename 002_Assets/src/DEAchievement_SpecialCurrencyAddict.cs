/*
 * A one-level achievement that becomes claimable once the total special currency collected from
 * the map reaches 100, and it pays 10 runes. Its level is kept in the shared game stats, so one
 * claim makes currentLevel equal maxLevel and closes it.
 */
using UnityEngine;

public class DEAchievement_SpecialCurrencyAddict : DEAchievement
{
	private int currencyRequired = 100;

	public DEAchievement_SpecialCurrencyAddict(DEGameState world) : base(world)
	{
		
	}

	public override int maxLevel
	{
		get
		{
			return 1;
		}
	}
	
	public override int currentLevel
	{
		get
		{
			return this.world.gameStats.achievement_SpecialCurrencyAddict_Level;
		}
	}
	
	public override void IncrementLevel()
	{
		this.world.gameStats.achievement_SpecialCurrencyAddict_Level++;
	}

	public override string Id()
	{
		return "special_currency_addict";
	}

	public override string GetTitle()
	{
		return Priralin.UIText.Get("achievement_special_currency_addict_title");
	}
	
	public override string GetDescription()
	{
		// The requirement is passed as the text argument so the description shows the same 100
		// that progress is checked against.
		return Priralin.UIText.Get("achievement_special_currency_addict_description", currencyRequired.ToString());
	}
	
	public override int GetProgressRequired()
	{
		return this.currencyRequired;
	}

	public override int GetReward()
	{
		return 10;
	}
	
	public override int GetCurrentProgress()
	{
		return this.world.gameStats.totalSpecialCurrencyCollectedFromMap;
	}

}
