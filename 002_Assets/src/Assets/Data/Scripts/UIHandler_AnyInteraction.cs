/*
 * Records recent interaction in a shared static counter. Pressing the owner button, or holding any
 * mouse button over the owner container, sets it to 3. Each ResetState call lowers it by one, so
 * check stays true for three resets after the last interaction.
 */
using UnityEngine;
using Priralin;

public class UIHandler_AnyInteraction : UIControlHandler
{
	UIControl_Button button;
	UIControl_Container container;
	static int _check = 0;
	
	public static bool check
	{
		get{ return _check > 0; }
	}
	
	public static void ResetState()
	{
		if (_check > 0)
		{
			_check--;
		}
	}
	
	void Init()
	{
		button		= owner as UIControl_Button;
		container	= owner as UIControl_Container;
	}
	
	public override bool Update ()
	{
		if (button == null) Init();
		
		if (button != null && button.IsPressed())
		{
			_check	= 3;
		}
		
		if (container != null)
		{
			if (Input.GetMouseButton( 0 ) || Input.GetMouseButton( 1 ) ||
				Input.GetMouseButton( 2 ) || Input.GetMouseButton( 3 ))
			{

				Vector2 mouse = Input.mousePosition;
				// The mouse y counts up from the screen bottom; flipping it gives the top-down y
				// passed to Collide.
				mouse.y = Screen.height - mouse.y;
			
				if (container.Collide( mouse ))
				{
					_check	= 3;
				}
			}
		}
		
		return base.Update();
	}
}
