/*
 * Plays a click sound named by the owner's metadata, or ui_button_click when no metadata is set.
 */
using Priralin;

public class UIHandler_ButtonClickSound : UIControlHandler
{
	public string audioClipId
	{
		get
		{
			if (owner.info.metadata != null)
			{
				return owner.info.metadata;
			}
			else
			{
				return "ui_button_click";
			}
		}
	}
	
	public override void OnClick()
	{
		AudioManager.Play( audioClipId );
	}
}
