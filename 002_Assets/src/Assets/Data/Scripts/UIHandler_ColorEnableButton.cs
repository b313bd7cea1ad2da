/*
 * Tints a container's first sprite with its original colour while the container's first button is
 * enabled, and white while it is disabled, redrawing only when the enabled state changes.
 */
using Priralin;
using UnityEngine;

public class UIHandler_ColorEnableButton : UIControlHandler
{
	UIControl_Button button;
	UIControl_Sprite sprite;
	
	Color originalButtonColor = Color.green;
	
	/// <summary>
	/// -1 matches neither state, so the first Update always applies a colour.
	/// </summary>
	int state = -1;
	
	public override bool Update()
	{
		if( button == null ) {
			sprite = ( owner as UIControl_Container ).FindControl<UIControl_Sprite>();
			button = ( owner as UIControl_Container ).FindControl<UIControl_Button>();
			originalButtonColor = sprite.info.GetColor( Color.green );
		}
		
		if( button != null && sprite != null )
		{
			int newState = button.enabled ? 1 : 0;
			
			if (state != newState)
			{
				if (newState == 1)
				{
					sprite.MakeInfoUnique().SetColor( originalButtonColor );
				}
				else
				{
					sprite.MakeInfoUnique().SetColor( Color.white );
				}
				
				owner.DrawCallChanged();
				state	= newState;
			}
		}
		else
		{
			DEDebug.LogError( "UIHandler_ColorEnableButton - unable to locate controls" );
		}
		
		return true;
	}
}
