using UnityEngine;

/// <summary>
/// Debug label showing the amount of a currency stored in a storage (PlayerPrefs "ShowStoredCurrency").
/// Each currency has its own line.
/// </summary>
public class RenderObject_DebugCurrencyAmount : RenderObject_Text
{
	private DECurrencyType currencyType;

	public RenderObject_DebugCurrencyAmount(DEObject_Storage obj, DECurrencyType currencyType) : base(obj)
	{
		this.currencyType = currencyType;
	}

	public override void Update()
	{
		base.Update();

		if (drawCall == null)
		{
			CreateRender();
			if (drawCall != null)
			{
				drawCall.position += new Vector2(0, (int)currencyType * Map.tileHeightPixels / 2);
			}
		}

		if (drawCall != null)
		{
			SetText(DECurrencyTypeName.GetColor(currencyType) + (deObject as DEObject_Storage).GetUnitsStored(currencyType));
		}
	}
}
