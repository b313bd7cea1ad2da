using Priralin;

/// <summary>
/// Display names, icons and label colours of the currencies.
/// </summary>
public static class DECurrencyTypeName {

	public static string Name( DECurrencyType currencyType ) {
		switch( currencyType ) {
		case DECurrencyType.Currency0:
			return UIText.Get( "silver" );
		case DECurrencyType.LifeForce:
			return UIText.Get( "life_force" );
		case DECurrencyType.CurrencyP:
			return UIText.Get( "crystals" );
		}
		return string.Empty;
	}

	public static string IconName( DECurrencyType currencyType ) {
		switch( currencyType ) {
		case DECurrencyType.Currency0:
			return "icon_silver";
		case DECurrencyType.LifeForce:
			return "icon_lifeforce";
		case DECurrencyType.CurrencyP:
			return "icon_crystals";
		}
		return null;
	}

	// colour code put in front of a label's text
	public static string GetColor( DECurrencyType currencyType ) {
		switch( currencyType ) {
		case DECurrencyType.Currency0:
			return "#E0E0E0FF";
		case DECurrencyType.LifeForce:
			return "#FF4040FF";
		case DECurrencyType.CurrencyP:
			return "#40C0FFFF";
		}
		return string.Empty;
	}
}
