using System;

/// <summary>
/// In battle, shows the amount of a currency taken from a storage, flying off the storage, each time its stored
/// amount drops.
/// </summary>
public class RenderObject_ExtractCurrencyEffect : RenderObject
{
	private DECurrencyType currencyType;

	private Func<DECurrencyType, int> getStored;

	private int lastStored;

	public RenderObject_ExtractCurrencyEffect(DEObject_Storage obj, DECurrencyType currencyType, Func<DECurrencyType, int> getStored) : base(obj)
	{
		this.currencyType = currencyType;
		this.getStored = getStored;
		lastStored = getStored(currencyType);
	}

	public override void Update()
	{
		base.Update();

		int stored = getStored(currencyType);
		if (stored < lastStored && deObject.world.battleMode && Map.mapRoot != null)
		{
			RenderObjectManager.CreateGiveCurrencyEffect(deObject.position2D, currencyType, lastStored - stored);
		}
		lastStored = stored;
	}
}
