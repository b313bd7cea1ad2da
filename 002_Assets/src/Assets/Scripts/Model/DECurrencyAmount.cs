/// <summary>
/// An amount of one currency, such as the cost of an action.
/// </summary>
public class DECurrencyAmount {
	public DECurrencyType currencyType;
	public int amount;

	public static DECurrencyAmount Create( DECurrencyType currencyType, int amount ) {
		DECurrencyAmount ret = new DECurrencyAmount();
		ret.currencyType = currencyType;
		ret.amount = amount;
		return ret;
	}
}
