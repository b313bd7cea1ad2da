/*
 * A 2x2 targetable unit storage that spawns one NPC builder when some upgrading structure has no
 * builder targeting it. Update runs the check on a counter rather than every frame, and the new
 * builder is housed here and updated once right away.
 */
using UnityEngine;

public class DEObject_Hutch : DEObject_UnitStorage
{
	public DEObject_Unit_NPC_Builder builder;
	
	public DEObject_Hutch()
	{
		shape = new FShape_Rect(new Vector2(2, 2));
	}

    public override bool isTargetable
    {
		get { return true; }
    }

	public override Vector2 gridArea
	{
		get { return new Vector2(2, 2); }
    }

	public override string objectTypeId
	{
		get { return "hutch"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Hutch"; }
	}

	public override void Update()
	{
		base.Update();
		
		// The counter starts at 1000, so the first Update checks at once. After each check it is
		// reset to id%5, which staggers hutches so each one checks every 27 to 31 updates.
		if(worldNeedsBuilderCounter++ >= 30)
		{
			// A hutch spawns only one builder, since builder stays set after spawning.
			if (builder == null && WorldNeedsBuilder())
			{
				builder = new DEObject_Unit_NPC_Builder();
				builder.SetPosition(position2D);
				builder.house = this;
				world.AddObject(builder);
				builder.Update(); // do this once right away - this "starts" the builder
			}
			
			worldNeedsBuilderCounter = id%5;
		}
	}

		private bool WorldNeedsBuilder()
		{
		// In battle mode, no builder is needed after the first 3 updates.
		if (world.battleMode && world.updateCount > 3)
			{
				return false;
			}

		wnb_allBuilders = world.GetObjects<DEObject_Unit_NPC_Builder>(wnb_allBuilders, 4);
			for (var i = 0; i < world.ObjectCount(); ++i)
			{
				var structure = world.GetObjectByIndex(i) as DEObject_Structure;
				if (structure != null && structure.upgrading)
				{
					var foundMatch = false;
					// The reused array is scanned only up to its first null entry.
					for (var j = 0; j < wnb_allBuilders.Length && wnb_allBuilders[j] != null; ++j)
					{
						var builder = wnb_allBuilders[j];
						if (builder.targetObject == structure)
						{
										foundMatch = true;
										break;
						}
					}
					if (!foundMatch)
					{
						// A single upgrading structure without a builder targeting it is enough.
						return true;
							}
						}
					}
		return false;
	}
	private DEObject_Unit_NPC_Builder[] wnb_allBuilders;
	private int worldNeedsBuilderCounter = 1000;
}
