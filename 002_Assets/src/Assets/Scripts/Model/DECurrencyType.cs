/// <summary>
/// The currencies of the game. The values below Num index the storages of a structure.
/// </summary>
public enum DECurrencyType {
	Currency0 = 0,          // silver
	LifeForce = 1,
	CurrencyP = 2,          // crystals (runes), never extracted
	LAST_EXTRACTOR = 2,
	Num = 3,
	INVALID = 255
}
