/*
 * Overlays translucent red tiles on the cells of a 50x50 map grid where units cannot be deployed.
 * It then fades the overlay in, holds it and fades it out before removing its draw call. Setup
 * reads the owner as that draw call, and RenewTimer extends the display.
 */
using UnityEngine;
using Priralin;

public class UIControlHandler_DeployableArea : UIControlHandler
{
	UIControl_DrawCall drawCall;
	DEGameState world;
	
	public float timer	= 0f;

	public UIControlHandler_DeployableArea( DEGameState world )
	{
		this.world	= world;
	}
	
	public void Setup()
	{
		drawCall = owner as UIControl_DrawCall;
		
		drawCall.MakeInfoUnique();
		drawCall.info.zOffset	= 191f;
		drawCall.info.size		= "1,1";
		
		drawCall.RemoveAll();
		
		for (int x = 0; x < 50; x++)
		{
			for (int y = 0; y < 50; y++)
			{
				// Each cell is tested at its centre, e.g. cell (3,4) is tested at (3.5,4.5).
				if (world.CanDeployUnitAt( new Vector2( x + 0.5f, y + 0.5f ) ) == false)
				{
					AddSpriteAt( x, y );
				}
			}
		}
	}
	
	void AddSpriteAt(  int x, int y  )
	{
		Vector2 mapPosition	= new Vector2( x + 0.5f, y + 0.5f );
		Vector2 uiPosition	= Map.MapToUI( mapPosition );
		
		UIControl_Sprite sprite = UISystem.CreateControl<UIControl_Sprite>( "spriteTemplate" );
		
		sprite.MakeInfoUnique();
		sprite.info.offset	= ((int)(uiPosition.x - Map.tileWidthPixels / 2)) + "," + ((int)(uiPosition.y - Map.tileHeightPixels / 2));
		sprite.info.size	= Map.tileWidthPixels + "," + Map.tileHeightPixels;
		sprite.info.spriteId= "debug_tile";
		sprite.info.SetColor( new Color( 0.8f, 0f, 0f, 0.5f ) );
		
		drawCall.Add( sprite );
	}
	
	public override bool Update()
	{
		// The timer gains 1/60 per Update. Alpha rises over 0–0.3 (0.15 gives 0.5), holds until 1,
		// and falls over 1–1.3, after which the draw call is removed.
		if (timer < 0.3f)
		{
			timer	= timer + 1f / 60f;
			
			float alpha	= DE.Clamp01( timer / 0.3f );
			drawCall.uniqueMaterial.color	= new Color( 1f, 1f, 1f, alpha );
		}
		else if (timer > 1f)
		{
			timer	= timer + 1f / 60f;
			
			float dtimer	= timer - 1f;
			
			float alpha	= 1f - DE.Clamp01( dtimer / 0.3f );
			drawCall.uniqueMaterial.color	= new Color( 1f, 1f, 1f, alpha );
		
			if (dtimer > 0.3f)
			{
				drawCall.RemoveFromTree();
			}
		}
		else
		{
			timer	= timer + 1f / 60f;
		}
		
		return base.Update();
	}
	
	public void RenewTimer()
	{
		if (timer >= 1f + 0.3f)
		{
			timer	= 0f;
		}
		else if (timer > 0.3f)
		{
			if (timer > 1f)
			{
				// Turns a fade-out into a fade-in at the same alpha: timer 1.1 (alpha 0.67)
				// becomes 0.2 (alpha 0.67). A finished fade restarts at 0, and a hold restarts at
				// 0.3.
				timer	= DE.Clamp( 0.3f - (timer - 1f), 0f, 1f+0.3f );
			}
			else
			{
				timer	= 0.3f;
			}
		}
	}
}
