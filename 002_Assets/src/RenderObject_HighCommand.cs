using UnityEngine;
using Priralin;

/// <summary>
/// Render object for a high command.
/// </summary>
public class RenderObject_HighCommand : RenderObject_Structure
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_HighCommand"/> class.
	/// </summary>
	/// <param name="obj">Object.</param>
	public RenderObject_HighCommand(DEObject_Storage obj) : base(obj)
	{
		// Add 2 extract currency effects because we need to extract LifeForce & Currency0
		AddChild(new RenderObject_ExtractCurrencyEffect(
			obj,
			DECurrencyType.LifeForce,
			(deObject as DEObject_Storage).GetUnitsStored));

		AddChild(new RenderObject_ExtractCurrencyEffect(
			obj,
			DECurrencyType.Currency0,
			(deObject as DEObject_Storage).GetUnitsStored));

		if (PlayerPrefs.GetInt("ShowStoredCurrency", 0) == 1)
		{
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.LifeForce));
			AddChild(new RenderObject_DebugCurrencyAmount(obj, DECurrencyType.Currency0));
		}
	}
}
