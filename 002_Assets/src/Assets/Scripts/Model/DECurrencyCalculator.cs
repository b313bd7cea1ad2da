using System;

/// <summary>
/// Converts time and soft currency into the premium currency (crystals).
/// </summary>
public static class DECurrencyCalculator {

	public static int TimeToPremiumCurrency( double hours ) {
		if( hours <= 0 ) {
			return 0;
		}
		return Math.Max( 1, (int)Math.Ceiling( hours * 2 ) );
	}

	public static int CurrencyToPremiumCurrency( int amount, DECurrencyType currencyType = DECurrencyType.Currency0 ) {
		if( amount <= 0 ) {
			return 0;
		}
		return Math.Max( 1, (int)Math.Ceiling( amount / 100.0 ) );
	}
}
