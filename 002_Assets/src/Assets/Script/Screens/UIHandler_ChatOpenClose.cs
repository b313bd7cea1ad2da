using UnityEngine;
using Priralin;

// The chat window's open/close button: "enabled" while the chat panel is open (expanded)

public class UIHandler_ChatOpenClose : UIButtonClickHandler
{
	public bool enabled = false;

	public override void OnClick_Impl()
	{
		enabled = !enabled;
	}

	public override bool Update()
	{
		if (UIGroupState.chatWindowForceClose)
		{
			enabled = false;
			UIGroupState.chatWindowForceClose = false;
		}

		UIControl_Container chatWindow = owner.FindParent<UIControl_Container>("chat_window");
		if (chatWindow != null)
		{
			chatWindow.FindControl<UIControl_Container>("active_chat_pane", true).visible = enabled;
		}

		return base.Update();
	}
}
