/// <summary>
/// A unit of the town that takes no side in battles (e.g. the builders). It counts as friendly, so it is never an attacker.
/// </summary>
public abstract class DEObject_Unit_NPC : DEObject_Unit {

    protected DEObject_Unit_NPC() {
        friendly = true;
    }
}
