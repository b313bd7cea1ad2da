using UnityEngine;
using Priralin;

/// <summary>
/// Render object for a simple projectile.
/// </summary>
public class RenderObject_Projectile_Shot : RenderObject_SpriteAnim_SimpleAnim
{
	/// <summary>
	/// Whether or not the gameobject has been aligned to face the target.
	/// </summary>
	private bool alignedDrawCall = false;

	/// <summary>
	/// Initializes a new instance of the <see cref="RenderObject_Projectile_Shot"/> class.
	/// </summary>
	/// <param name="obj">Project object</param>
	public RenderObject_Projectile_Shot(DEObject_Projectile obj) :
		base(
			obj,
			DE.GCPrefix("Atlases/Map/Map0Atlas"),
			"bullet",
			"fly",
			DE.GCPrefix("Atlases/Map/Map0Material"),
			false,
			10,
			0)
	{
	}

	/// <Docs>Update is called every frame.</Docs>
	public override void Update()
	{
		base.Update();

		if (!alignedDrawCall && 
		    drawCall != null && 
		    drawCall.GetGameObject() != null)
		{
			DEObject targetObject = (deObject as DEObject_Projectile).target;
			if (targetObject != null)
			{
				Vector2 targetPos = Map.MapToUI(targetObject.position3D);
				Vector2 mePos = Map.MapToUI(deObject.position3D);
				Vector2 diff = targetPos - mePos;
				
				float angle = Mathf.Atan2(diff.y, diff.x);
				
				drawCall.GetGameObject().transform.localRotation = Quaternion.Euler(new Vector3(0, 0, angle * Mathf.Rad2Deg));

				alignedDrawCall = true;
			}
		}
	}
}
