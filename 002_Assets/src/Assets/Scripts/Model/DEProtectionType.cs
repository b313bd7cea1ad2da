/// <summary>
/// A shield the player can buy with crystals: no attacks for some days, then a cool down before the same shield can be bought again.
/// </summary>
public class DEProtectionType {
	public int id;              // index in DEProtectionTypes
	public string textId;
	public int cost;            // crystals
	public int days;
	public int coolDownDays;

	public DEProtectionType( int id, string textId, int cost, int days, int coolDownDays ) {
		this.id = id;
		this.textId = textId;
		this.cost = cost;
		this.days = days;
		this.coolDownDays = coolDownDays;
	}
}
