/*
 * Shows the texts queued in UserMessages as toasts, one at a time. Each toast stays 2.5 seconds
 * and then fades out, and the next text is taken on the same frame.
 */
using UnityEngine;
using Priralin;

// Shows the messages of UserMessages one at a time

public class UIGroup_UserMessages : UIGroup
{
	const float displayTime = 2.5f;

	UIControl_Container container;
	float timeLeft;

	public override void Update()
	{
		if (container != null)
		{
			timeLeft -= Time.deltaTime;
			if (timeLeft > 0)
			{
				return;
			}
			FadeOutAndDie(container);
			container = null;
		}

		string text = UserMessages.GetNext();
		if (text != null)
		{
			container = UISystem.CreateControl<UIControl_Container>("userMessage");
			container.SetTextInChildLabels(text);
			Game.uiDrawCall.Add(container);
			timeLeft = displayTime;
		}
	}

	public override void Shutdown()
	{
		// A toast still showing is removed at once, without fading.
		if (container != null)
		{
			container.RemoveFromTree();
			container = null;
		}
	}
}
