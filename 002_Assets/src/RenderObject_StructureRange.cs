/*
 * Draws a ground circle sized to a structure's attack range on the map while that structure is
 * selected or being moved. The draw call is created when needed and handed to fade-out and
 * scale-up handlers when not. The Min subclass swaps in the minimum range and the
 * "groundCircleOpen" template.
 */
using System;
using UnityEngine;

public class RenderObject_StructureRange : RenderObject
{
	protected Priralin.UIControl_DrawCall drawCall;

	public RenderObject_StructureRange(DEObject obj) : base(obj)
	{
	}

	protected virtual string controlName
	{
		get
		{
			return "groundCircle";
		}
	}

	protected virtual float range
	{
		get
		{
			return this.deObject.spreadsheet.attackRange;
		}
	}

	/// <summary>
	/// Does nothing without Map.mapRoot, so Update tries again on later frames.
	/// </summary>
	protected void CreateDrawCall()
	{
		if (this.drawCall == null && Map.mapRoot != null)
		{
			this.drawCall = Priralin.UISystem.CreateControl<Priralin.UIControl_DrawCall>(this.controlName);
			if (this.drawCall != null && Map.mapRoot != null)
			{
				this.drawCall.AddHandler(new UIHandler_AlphaFadeIn());
				this.drawCall.AddHandler(new UIHandler_ScaleIn());
				Map.mapRoot.Add(this.drawCall);
				this.UpdatePosition();
			}
		}
	}

	public void UpdatePosition()
	{
		if (this.drawCall != null)
		{
			Priralin.UISprite s = this.drawCall.FindControl<Priralin.UIControl_Sprite>(true).GetSprite();
			float r = this.range;
			float isoTileSize = 4.5f;
			// Scales the sprite by range over a 4.5 tile size: a sprite 90 wide with range 9
			// becomes 90 * 9 / 4.5 = 180 wide.
			Vector2 size = new Vector2((s.originalWidth * r) / isoTileSize, (s.originalHeight * r) / isoTileSize);
			this.drawCall.info.size = size.x + "," + size.y;
			this.drawCall.info.zOffset = 191f;

			Vector2 pos = Map.MapToUI(this.deObject.position2D);
			this.drawCall.info.offset = pos.x + "," + pos.y;
			this.drawCall.position = new Vector2(pos.x, pos.y);
			this.drawCall.Realign();
		}
	}

	private void DestroyDrawCall()
	{
		if (this.drawCall != null)
		{
			this.drawCall.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			this.drawCall.AddHandler(new UIHandler_ScaleUp());
			// Dropping the reference lets Update create a new draw call while the old one animates
			// out.
			this.drawCall = null;
		}
	}

	public override void Shutdown()
	{
		this.DestroyDrawCall();
		base.Shutdown();
	}

	public override void Update()
	{
		base.Update();

		// show for selected or moving structures
		bool showing = false;

		// The object is cast to DEObject_Structure; an object of another type casts to null.
		if (Input_StructureMovement.GetSelectedStructures().Contains(this.deObject as DEObject_Structure) ||
			Input_StructureMovement.GetMovingStructures().Contains(this.deObject as DEObject_Structure)
		)
		{
			showing = true;
		}

		if (showing && this.drawCall == null)
		{
			CreateDrawCall();
			UpdatePosition();
		}
		else if (!showing && this.drawCall != null)
		{
			DestroyDrawCall();
		}
	}

	public override void Reposition()
	{
		this.UpdatePosition();
		base.Reposition();
	}
}

public class RenderObject_StructureRange_Min : RenderObject_StructureRange
{
	public RenderObject_StructureRange_Min(DEObject obj) : base(obj)
	{
	}

	protected override float range
	{
		get
		{
			return this.deObject.spreadsheet.attackRangeMin;
		}
	}

	protected override string controlName
	{
		get
		{
			return "groundCircleOpen";
		}
	}
}
