/// <summary>
/// Bubble over a structure that is not connected to the network (GC); tapping it selects the structure.
/// </summary>
public class RenderObject_ConnectionCollectBubble : RenderObject_CollectBubble
{
	public RenderObject_ConnectionCollectBubble(DEObject_Structure obj) : base(obj)
	{
	}

	protected override bool ShouldDisplay()
	{
		return deObject.hitPoints > 0 && !(deObject as DEObject_Structure).IsConnectedToNetwork();
	}

	protected override void DoCollect()
	{
		Input_StructureMovement.SelectStructure(deObject as DEObject_Structure);
	}

	protected override string GetSpriteId()
	{
		return "icon_disconnected";
	}
}
