// Stand-in for NGUI's input controls UIButton, UIButtonMessage, UICheckbox, UISlider, UIPopupList and UIInput (not the real plug-in).
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	/// <summary>
	/// Only clicks send the message here; NGUI's version can also fire on hover, press or
	/// double-click.
	/// </summary>
	void OnClick()
	{
		UIButton button = GetComponent<UIButton>();
		if (!enabled || string.IsNullOrEmpty(functionName) || (button != null && !button.isEnabled))
			return;
		(target != null ? target : gameObject).SendMessage(functionName, gameObject);
	}
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	public UISprite checkSprite;
	public bool startsChecked = true;
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	public OnStateChange onStateChange;

	bool mChecked;
	bool mSet;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			mSet = true;
			bool changed = mChecked != value;
			mChecked = value;
			if (checkSprite != null)
				checkSprite.alpha = value ? 1f : 0f;
			if (!changed)
				return;
			if (onStateChange != null)
				onStateChange(value);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value);
		}
	}

	void Start()
	{
		if (!mSet)
			isChecked = startsChecked;
	}

	void OnClick()
	{
		if (enabled)
			isChecked = !isChecked;
	}
}

public class UISlider : MonoBehaviour
{
	float mValue = 1f;

	/// <summary>
	/// Only clamps and stores here; NGUI's slider also redraws and notifies listeners.
	/// </summary>
	public float sliderValue { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIPopupList : MonoBehaviour
{
	public delegate void OnSelectionChange(string item);

	public List<string> items = new List<string>();
	public UILabel textLabel;
	public OnSelectionChange onSelectionChange;

	string mSelection;

	public string selection
	{
		get { return mSelection; }
		set
		{
			if (mSelection == value)
				return;
			mSelection = value;
			if (textLabel != null)
				textLabel.text = value;
			if (onSelectionChange != null)
				onSelectionChange(value);
		}
	}
}

public class UIInput : MonoBehaviour
{
	public UILabel label;

	string mText = "";

	public string text
	{
		get { return label != null ? label.text : mText; }
		set
		{
			mText = value ?? "";
			if (label != null)
				label.text = mText;
		}
	}
}
