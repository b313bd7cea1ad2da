/// <summary>
/// The direction an animation faces on the isometric map: NE is +x, SE is +y, SW is -x, NW is -y.
/// None: an animation without facings.
/// </summary>
public enum Facing
{
    None,
    NE,
    SE,
    SW,
    NW
}
