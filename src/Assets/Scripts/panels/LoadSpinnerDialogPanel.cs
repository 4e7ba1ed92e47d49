/*
 * Shows a modal loading spinner: a disc sprite bounces while the caption cycles through zero to
 * three trailing dots. AnimateIn claims a slot in the shared StackablePanelStacks array and places
 * the panel in depth in front of what is already showing. It picks the disc sprite, fades the
 * background in and starts the bounce chain together with the UpdateLoadingText coroutine.
 * AnimateOut frees the slot and fades the background out, then parks the panel off screen instead
 * of destroying it, so one instance is reused. _isShowing gates every entry point and ends both
 * coroutines.
 */
using UnityEngine;
using System.Collections;
using TextMeshPro = TMPro.TextMeshPro;

public class LoadSpinnerDialogPanel : StackablePanel<LoadSpinnerDialogPanel>
{
	/// <summary>
	/// Sprite ids wrap at this count, e.g. second 437 gives 437 % 150 = 137.
	/// </summary>
	public static int MaxUnitNumShown = 150;
	private static string _defaultDisplayText = "Connecting";
	/// <summary>
	/// Caption shown before the dots; when null, _defaultDisplayText is used.
	/// </summary>
	public string DisplayText { get; set; }
	[SerializeField] private SpriteRenderer _diskSprite;
	[SerializeField] private TextMeshPro _loadingText;
	/// <summary>
	/// Built on the first show and reused afterwards; UpdateLoadingText restarts it and AnimateOut
	/// pauses it.
	/// </summary>
	private TweenChain _tweenChain;
	/// <summary>
	/// Whole-second timestamps; a show in the same second as the last hide keeps the previous disc
	/// sprite.
	/// </summary>
	private int _prevAnimateInTime;
	private int _prevAnimateOutTime;
	
	/// <summary>
	/// Returning false keeps the panel alive after hiding so the next AnimateIn can reuse it.
	/// </summary>
	protected override bool DestroyAfterAnimateOut
	{
		get
		{
			return false;
		}
	}
	
	/// <summary>
	/// A single-argument call resolves here rather than to the overload below, because C# prefers
	/// the candidate with no omitted optional parameters.
	/// </summary>
	public override void AnimateIn(float offset)
	{
		if (_isShowing)
		{
			return;
		}
		
		_isShowing = true;
		
		// find first nth stack that is null, and the one before it is not null
		float lastStackZPos = 0;
		// Scans from the top for the lowest free slot above the occupied ones, e.g. slots [A, B,
		// null, null] give slot 2.
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null && (i == 0 || StackablePanelStacks.Stacks[i - 1] != null))
			{
				_stackId = i;
				StackablePanelStacks.Stacks[i] = this;
				
				if (i - 1 >= 0)
				{
					// The panel in the slot below sets the depth this one stacks in front of.
					lastStackZPos = StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
				}
				break;
			}
		}
		
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			// Uses whichever is nearer the camera, the stacked panel or the current non-stackable
			// panel.
			lastStackZPos = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, lastStackZPos);
		}
		
		// ensure that the first stack is always at this position
		if (lastStackZPos > -500)
		{
			lastStackZPos = -500;
		}
		
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		transform.localPosition = new Vector3(0, 0, lastStackZPos - ((_stackId + 1) * 50) + offset);
		
		int t = (int)Time.time;
		int id = (t == _prevAnimateOutTime) ? _prevAnimateInTime : t;
		_prevAnimateInTime = id;
		int spriteId = id % MaxUnitNumShown;
		
		// The sprite is only looked up once dynamic assets have loaded, and a null result keeps
		// the current sprite.
		if (SolvaraMonoSingleton<DynamicAssetsManager>.Instance.IsLoadingComplete)
		{
			Sprite sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(spriteId);
			if (sprite != null)
			{
				_diskSprite.sprite = sprite;
			}
		}
			
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		_animateTween = _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.1f, 0, 0.34f);
		
		if (_tweenChain == null)
		{
			_tweenChain = new TweenChain();
			// Relative moves of +80 then -80 return the disc to its start, and the two steps last
			// 1 second together.
			_tweenChain.append(Go.to(_diskSprite.transform, 0.25f, new TweenConfig().localPosition(new Vector3(0, 80, 0), true).setEaseType(EaseType.QuadOut)));
			_tweenChain.append(Go.to(_diskSprite.transform, 0.75f, new TweenConfig().localPosition(new Vector3(0, -80, 0), true).setEaseType(EaseType.BounceOut)));
			// Keeps the chain after it completes so goToAndPlay and pause can reuse it.
			_tweenChain.autoRemoveOnComplete = false;
		}
		_tweenChain.play();
		
		StartCoroutine(UpdateLoadingText());
	}
	
	/// <summary>
	/// Unlike the override, this sets the sprite without checking IsLoadingComplete, and a positive
	/// duration hides the panel automatically.
	/// </summary>
	public void AnimateIn(float offset, float duration = -1f)
	{
		if (_isShowing)
		{
			return;
		}
		
		_isShowing = true;
		
		// find first nth stack that is null, and the one before it is not null
		float lastStackZPos = 0;
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null && (i == 0 || StackablePanelStacks.Stacks[i - 1] != null))
			{
				_stackId = i;
				StackablePanelStacks.Stacks[i] = this;
				
				if (i - 1 >= 0)
				{
					lastStackZPos = StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
				}
				break;
			}
		}
		
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			lastStackZPos = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, lastStackZPos);
		}
		
		// ensure that the first stack is always at this position
		if (lastStackZPos > -500)
		{
			lastStackZPos = -500;
		}
		
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		transform.localPosition = new Vector3(0, 0, lastStackZPos - ((_stackId + 1) * 50) + offset);
		
		int t = (int)Time.time;
		int id = (t == _prevAnimateOutTime) ? _prevAnimateInTime : t;
		_prevAnimateInTime = id;
		int spriteId = id % MaxUnitNumShown;
		
		Sprite sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(spriteId);
		_diskSprite.sprite = sprite;
		
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		_animateTween = _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.1f, 0, 0.34f);
		
		if (_tweenChain == null)
		{
			_tweenChain = new TweenChain();
			_tweenChain.append(Go.to(_diskSprite.transform, 0.25f, new TweenConfig().localPosition(new Vector3(0, 80, 0), true).setEaseType(EaseType.QuadOut)));
			_tweenChain.append(Go.to(_diskSprite.transform, 0.75f, new TweenConfig().localPosition(new Vector3(0, -80, 0), true).setEaseType(EaseType.BounceOut)));
			_tweenChain.autoRemoveOnComplete = false;
		}
		_tweenChain.play();
		
		StartCoroutine(UpdateLoadingText());
		
		if (duration > 0f)
		{
			StartCoroutine(WaitAndAnimateOutCoroutine(duration));
		}
	}
	
	private IEnumerator WaitAndAnimateOutCoroutine(float duration)
	{
		float animOutTime = Time.time + duration;
		// Polls once per frame; the loop also ends if the panel is hidden another way before the
		// time is up.
		while (_isShowing)
		{
			yield return null;
			if (Time.time > animOutTime)
			{
				AnimateOut(true);
			}
		}
	}
	
	public override void AnimateOut(bool setInactive)
	{
		if (!_isShowing)
		{
			return;
		}
		
		_isShowing = false;
		// Releases the stack slot so the next stackable panel can take it.
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;
		transform.parent = null;
		
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		_animateTween = _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.1f, 0, null);
		// The transform check skips the parking move if the object was destroyed before the fade
		// finished.
		_animateTween.setOnCompleteHandler((obj) => 
		{  
			if (transform)
			{
				transform.localPosition = new Vector3(-2000, -2000, 0);
			}
			
			if (_tweenChain != null)
			{
				_tweenChain.pause();
			}
		});
		
		_loadingText.text = string.Empty;
		_prevAnimateOutTime = (int)Time.time;
	}
	
	protected override void OnDestroy()
	{
		// The chain is destroyed only while the Go reference is still present.
		if (Go.reference)
		{
			if (_tweenChain != null)
			{
				_tweenChain.destroy();
			}
		}
		
		base.OnDestroy();
	}
	
	private IEnumerator UpdateLoadingText()
	{
		int curLoadString = 0;
		float time = 0;
		
		while (_isShowing)
		{
			string baseText = (DisplayText != null) ? DisplayText : _defaultDisplayText;
			
			if (curLoadString == 0)
			{
				_loadingText.text = baseText;
			}
			else if (curLoadString == 1)
			{
				_loadingText.text = baseText + ".";
			}
			else if (curLoadString == 2)
			{
				_loadingText.text = baseText + "..";
			}
			else
			{
				_loadingText.text = baseText + "...";
			}
			
			// Restarts the 1-second bounce on steps 0 and 2, so it plays once for every two
			// 0.5-second dot steps.
			if (curLoadString == 0 || curLoadString == 2)
			{
				_tweenChain.goToAndPlay(0);
			}
			
			curLoadString++;
			if (curLoadString > 3)
			{
				curLoadString = 0;
			}
			
			time = 0.50f;
			// Waits 0.5 seconds but stops early once the panel hides.
			while (time > 0 && _isShowing)
			{
				time -= Time.deltaTime;
				yield return null;
			}
		}
	}
}
