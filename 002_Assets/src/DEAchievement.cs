/*
 * Base for achievements whose level and progress live in the shared game state. Subclasses supply
 * the level and progress values, requirement and reward. Claim checks CanBeClaimed, pays the
 * reward in runes, then raises the level.
 */
using UnityEngine;

public abstract class DEAchievement
{
	protected DEGameState world;

	public abstract int maxLevel {get;}
	public abstract int currentLevel {get;}
	public abstract string Id();
	public abstract string GetTitle();
	public abstract string GetDescription();
	public abstract int GetProgressRequired();
	public abstract int GetCurrentProgress();
	public abstract int GetReward();
	public abstract void IncrementLevel();

	protected DEAchievement(DEGameState world)
	{
		if (world == null)
		{
			DEDebug.LogError("world is null");
		}
		this.world = world;
	}

	public virtual bool Claim()
	{
		if (this.CanBeClaimed())
		{
			// The reward is read before IncrementLevel because subclasses look it up by
			// currentLevel. Swapping the two lines would pay the next level's reward.
			this.world.GiveRunes(this.GetReward());
			this.IncrementLevel();
			Analytics.LogEvent("Achievements", "Claim", this.GetTitle(), 0L);
			return true;
		}
		return false;
	}

	public virtual bool CanBeClaimed()
	{
		// Claimable only below maxLevel with progress at or above the requirement. For example,
		// progress 100 of 100 at level 0 of 1 qualifies.
		return this.currentLevel < this.maxLevel && !(this.GetCurrentProgress() < this.GetProgressRequired());
	}

	/// <summary>
	/// Returns a hash code computed from this achievement's state.
	/// </summary>
	/// <returns>The state hash code.</returns>
	public int GetStateHashCode()
	{
		return this.GetProgressRequired() * 2 +
			this.GetCurrentProgress() * 3 +
				(this.CanBeClaimed() ? 1 : 0) * 5 +
					this.currentLevel * 7 +
					  this.maxLevel * 11;
	}

}
