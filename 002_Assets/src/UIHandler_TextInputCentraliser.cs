/*
 * While the on-screen keyboard is visible, shifts Game.uiDrawCall vertically so the owner moves
 * toward the middle of the height the keyboard leaves, closing half the gap each frame. Once the
 * keyboard hides, it eases the position back to zero; OnRemove resets it at once.
 */
using UnityEngine;
using Priralin;

public class UIHandler_TextInputCentraliser : UIControlHandler
{
	bool wasActivated = false;

	public override bool Update()
	{
		if (Game.uiDrawCall != null)
		{
			if (TouchScreenKeyboard.visible)
			{
				Rect area = TouchScreenKeyboard.area;
				if (Application.platform == RuntimePlatform.Android)
				{
					area.height = Screen.height/2;
				}
				var target = (Screen.height - area.height - owner.height) / 2f;
				var curr = owner.globalPosition.y;

				var difference = target - curr;

				// For example, a gap of -200 moves by -100, then by -50; gaps under one unit snap
				// exactly.
				var offset = difference * 0.5f;
				if (Mathf.Abs(offset) < 0.5f)
				{
					offset = target - curr;
				}

				Game.uiDrawCall.position = Game.uiDrawCall.position + new Vector2(0, offset);
				Game.uiDrawCall.SetNeedsRebuild();
				wasActivated = true;
			}
			else if (wasActivated)
			{
				var y = Game.uiDrawCall.position.y;
				if (Mathf.Abs(y) > 0.5f)
				{
					y *= 0.5f;
				}
				else
				{
					y = 0;
				}
				Game.uiDrawCall.position = new Vector2(0, y);

				if (y == 0)
				{
					wasActivated = false;
				}
			}
		}

		return true;
	}

	public override void OnRemove()
	{
		if (wasActivated)
		{
			Game.uiDrawCall.position = new Vector2(0, 0);
			Game.uiDrawCall.SetNeedsRebuild();
		}
	}
}
