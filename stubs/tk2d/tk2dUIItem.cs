// Stand-in for 2D Toolkit's UI controls (plug-in not rebuilt): tk2dUIItem (a button: pressed, held, released and
// clicked by tk2dUIManager from the mouse or the host's Tap, or by SimulateClick), tk2dUIToggleButton (an item that
// flips IsOn when clicked), tk2dUIToggleButtonGroup (its toggle buttons: the one turned on is selected),
// tk2dUIProgressBar, tk2dUIScrollableArea and tk2dUIMask. They keep their values; nothing is drawn.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnDown, OnUp, OnClick, OnRelease, OnDownAndHold;
	public event Action<tk2dUIItem> OnClickUIItem;

	public bool IsPressed { get; private set; }

	// Items are only pressed through the UI manager, so there is one wherever there are items.
	void Awake()
	{
		tk2dUIManager.Touch();
	}

	public void DeleteOnClickEvents() => OnClick = null;

	// Down, up, click and release, as a tap on the item gives.
	public void SimulateClick()
	{
		Press();
		Release(true);
	}

	// The host's tap (a finger's, not tk2d's): down now, held through the next frame, then let go over the item.
	public void Tap() => tk2dUIManager.Instance.Tap(this);

	internal void Press()
	{
		IsPressed = true;
		OnDown?.Invoke();
	}

	internal void Hold() => OnDownAndHold?.Invoke();

	internal void Release(bool click)
	{
		IsPressed = false;
		OnUp?.Invoke();
		if (click) Click();
		OnRelease?.Invoke();
	}

	internal virtual void Click()
	{
		OnClick?.Invoke();
		OnClickUIItem?.Invoke(this);
	}
}

public class tk2dUIToggleButton : tk2dUIItem
{
	public event Action<tk2dUIToggleButton> OnToggle;
	bool _isOn;

	// A change raises OnToggle.
	public bool IsOn
	{
		get => _isOn;
		set
		{
			if (_isOn == value) return;
			_isOn = value;
			OnToggle?.Invoke(this);
		}
	}

	internal override void Click()
	{
		IsOn = !IsOn;
		base.Click();
	}
}

public class tk2dUIToggleButtonGroup : MonoBehaviour
{
	[SerializeField] tk2dUIToggleButton[] toggleBtns;
	[SerializeField] int selectedIndex;

	public tk2dUIToggleButton[] ToggleBtns => toggleBtns;

	// Turns on the button at this index and the others off.
	public int SelectedIndex
	{
		get => selectedIndex;
		set
		{
			selectedIndex = value;
			for (int i = 0; i < toggleBtns.Length; i++) toggleBtns[i].IsOn = i == value;
		}
	}

	void Awake()
	{
		foreach (tk2dUIToggleButton btn in toggleBtns) btn.OnToggle += ButtonToggle;
		SelectedIndex = selectedIndex;
	}

	// A button turned on is selected; the selected one stays on.
	void ButtonToggle(tk2dUIToggleButton btn)
	{
		int index = Array.IndexOf(toggleBtns, btn);
		if (btn.IsOn) SelectedIndex = index;
		else if (index == selectedIndex) btn.IsOn = true;
	}
}

public class tk2dUIProgressBar : MonoBehaviour
{
	public float Value;
}

public class tk2dUIMask : MonoBehaviour { }

// Value is the scroll position (0 at the start, 1 at the end of the content); setting it raises OnScroll.
public class tk2dUIScrollableArea : MonoBehaviour
{
	public float VisibleAreaLength, ContentLength, SwipeScrollingVelocity;
	public tk2dUIItem backgroundUIItem;
	public event Action<tk2dUIScrollableArea> OnScroll;
	float _value;

	public float Value
	{
		get => _value;
		set
		{
			value = Mathf.Clamp01(value);
			if (_value == value) return;
			_value = value;
			OnScroll?.Invoke(this);
		}
	}

	public void SetScrollPercentWithoutEvent(float percent) => _value = Mathf.Clamp01(percent);
}
