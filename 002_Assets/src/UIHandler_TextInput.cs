/*
 * Turns a button into a text field fed by the device's TouchScreenKeyboard. The first Update finds
 * the button's "input" label. A click or BringUpKeyboard opens the keyboard, and while it is open
 * each Update trims and filters the text and copies it to the label. When the keyboard is done or
 * inactive, inputCompleteCallback gets the final text; a mouse release closes it on the next frame
 * without a callback.
 */
using UnityEngine;
using Priralin;


public class UIHandler_TextInput : UIControlHandler
{
	public delegate void InputCompleteDelegate(string inputText);

	/// <summary>
	/// Set by BringUpKeyboard; the next Update opens the keyboard through OnClick and clears the
	/// flag.
	/// </summary>
	bool openRequest = false;

	public int 					maxLength = 20;
	public InputCompleteDelegate 	inputCompleteCallback;

	UIControl_Label label;
	TouchScreenKeyboard keyboard;
	bool hideOnNextFrame;

	void Init()
	{
		var button = owner as UIControl_Button;
		if (button == null)
		{
			Debug.LogError("UIHandler_TextInput must be attached to a button");
			return;
		}

		label = button.FindControl<UIControl_Label>("input");
		if (label == null)
		{
			Debug.LogError("UIHandler_TextInput - label not found");
		}
		hideOnNextFrame = false;
		keyboard = null;
	}

	public void BringUpKeyboard()
	{
		openRequest = true;
	}

	string StripSpecialCharacters(string s)
	{
		// A null input gives a null result, because the null-conditional covers the whole Replace
		// chain.
		return s?.Replace("\n",string.Empty)
					.Replace("\r",string.Empty)
					.Replace("\t",string.Empty)
					.Replace("\\",string.Empty)
					.Replace("\0",string.Empty)
					.Replace("\f",string.Empty)
					.Replace("\v",string.Empty)
					.Replace("{"  ,string.Empty)
					.Replace("}"  ,string.Empty);
	}

	public override bool Update()
	{
		// Init runs again on every Update until the "input" label is found.
		if (label == null)
		{
			Init();
		}

		// Hiding nulls the keyboard, so the release that set this flag never reaches
		// inputCompleteCallback.
		if (hideOnNextFrame)
		{
			HideKeyboard();
			hideOnNextFrame = false;
			return base.Update();
		}

		if (keyboard != null)
		{
			Update_DeviceKeyboard();
		}

		if (openRequest)
		{
			OnClick();
			openRequest = false;
		}

		return base.Update();
	}

	void Update_DeviceKeyboard()
	{
		if (keyboard.done || !keyboard.active)
		{
			string text = keyboard.text;
			keyboard = null;

			if (inputCompleteCallback != null)
			{
				inputCompleteCallback(text);
			}

			return;
		}

		// Truncation runs before stripping. With maxLength 20, a 25-character entry is cut to 20
		// and may end shorter once special characters are removed.
		if (keyboard.text != null && keyboard.text.Length > maxLength)
		{
			keyboard.text = keyboard.text.Substring(0, maxLength);
		}

		string s = StripSpecialCharacters(keyboard.text);
		if (s != keyboard.text)
		{
			keyboard.text = s;
		}

		if (Input.GetMouseButtonUp(0))
        {
            hideOnNextFrame = true;
        }
		else
		{
            label.text = keyboard.text;
		}
	}

    void Update_EditorKeyboard()
	{
		if (Input.inputString != null && Input.inputString.Length > 0)
        {
            string nextChr = Input.inputString.Substring(0, 1);

            // If the key is the backspace key
            if (nextChr[0] == 8)
            {
                if (label.text != null && label.text.Length > 0)
                {
                    label.text = label.text.Substring(0, label.text.Length - 1);
                }
            }
            else
            {
                label.text += nextChr;
            }
        }

        if (label.text != null && label.text.Length > maxLength)
        {
            label.text = label.text.Substring(0, maxLength);
        }

		label.text = StripSpecialCharacters(label.text);
	}

	void HideKeyboard()
	{
		if (keyboard != null)
		{
			keyboard.active = false;
			keyboard = null;
		}
	}

	public override void OnRemove()
	{
		base.OnRemove();
		HideKeyboard();
	}

	public override void OnClick()
	{
		// Opens only when this handler holds no keyboard and none is visible. hideInput drops the
		// field shown above the keyboard, and autocorrection, multiline, secure and alert are all
		// off.
		if (keyboard == null)
		{
			if (!TouchScreenKeyboard.visible)
			{
				TouchScreenKeyboard.hideInput = true;
				keyboard = TouchScreenKeyboard.Open(label.text, TouchScreenKeyboardType.Default, false, false, false, false, string.Empty);
			}
		}
	}
}
