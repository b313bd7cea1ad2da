/// <summary>
/// Abstract populatable structure that adds only a protected empty constructor.
/// </summary>
public abstract class DEObject_ResourceHolder : DEObject_PopulatableStructure
{
    protected DEObject_ResourceHolder()
    {
    }
}
