using UnityEngine;
using Priralin;

/// <summary>
/// Render object for a removable, which derives from RenderObject_Structure.  
/// Adds a sound effect.
/// </summary>
public class RenderObject_Removable : RenderObject_Structure
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_Removable"/> class.
	/// </summary>
	/// <param name="obj">Project object</param>
	public RenderObject_Removable(DEObject_Removable obj) : base(obj)
	{
	}

	/// <summary>
	/// Shuts down this render object.
	/// </summary>
	public override void Shutdown()
	{
		DEObject_Removable removable = deObject as DEObject_Removable;
		if (removable != null && removable.awarded)
		{
			// show the award for the removable.
			if (removable.runesToGive > 0 && Map.mapRoot != null)
			{
				if (deObject.world.updateCount > 0)
				{
					RenderObjectManager.CreateGiveCurrencyEffect(deObject.position2D, DECurrencyType.CurrencyP, removable.runesToGive);
				}
				AudioManager.Play("ui_removable_givespecialcurrency");
			}

			AudioManager.Play("ui_removable_removed");
		}

		base.Shutdown();
	}
}
