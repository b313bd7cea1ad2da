/// <summary>
/// The sprite of a shooting defensive structure; it shows the structure's attack range while the structure is
/// selected or being moved.
/// </summary>
public class RenderObject_Sprite_DefensiveStructure : RenderObject_Sprite_Structure
{
    public RenderObject_Sprite_DefensiveStructure(DEObject_ShootingDefensiveStructure obj)
        : base(obj)
    {
        AddChild(new RenderObject_StructureRange(obj));
    }
}
