/*
 * Shows a loading overlay that claims a slot in the shared panel stack, fades in its background,
 * shows a tip prefab and loads the next scene in the background. AnimateIn places the overlay and
 * starts two coroutines. WaitAndShowTipsCoroutine creates a tip halfway through the fade.
 * WaitForGoAheadCoroutine waits for AllowSceneChange, then starts the load and keeps the new scene
 * inactive until a minimum time has passed and, when AllowPause is set, the continue button has
 * been pressed and released. AnimateOut frees the stack slot, stops both coroutines and destroys
 * the tip.
 */
using UnityEngine;
using System.Collections;
using System;

public class SceneTransitionTipsOverlay : StackablePanel<SceneTransitionTipsOverlay>
{
	/// <summary>
	/// Static, so tip rotation carries over between overlays. -1 means not yet seeded; the first
	/// show seeds it from the server timestamp, and each tip shown adds one.
	/// </summary>
	private static int _indexer = -1;

	[SerializeField]
	private GameObject[] _tipPrefabs;

	[SerializeField]
	private tk2dUIItem _continueBtn;

	[SerializeField]
	private Transform _tipsDisplayRootTransform;

	[SerializeField]
	private ParticleSystem _highlightReadyPS;

	[SerializeField]
	private TMPro.TextMeshPro _indicatorText;

	[SerializeField]
	private TMPro.TextMeshPro _readyText;

	[SerializeField]
	private SpriteRenderer _unitSprite;

	[SerializeField]
	private AudioClip _readySfx;

	[NonSerialized]
	public string SceneToLoad;

	[NonSerialized]
	public bool AllowSceneChange = true;

	[NonSerialized]
	public bool AllowPause = true;

	private TweenFlow _faderTween;

	private GameObject _instantiatedGO;

	[NonSerialized]
	public float FadeInTime = 1.5f;

	public override void AnimateIn(float offset = 0.0f)
	{
		if (_isShowing) 
			return;
		
		_isShowing = true;

		if (_indexer < 0)
		{
			_indexer = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		}

		float maxZOffset = 0;

		// Scans from the top down for the lowest empty slot whose slot below is filled, or slot 0.
		// For example, with three slots [A, null, null], slot 2 is skipped because slot 1 is
		// empty, slot 1 is taken, and A's z becomes the base. If every slot is full, nothing is
		// claimed and _stackId keeps its current value.
		for (int s = StackablePanelStacks.Stacks.Length - 1; s >= 0; s--)
		{
			if (StackablePanelStacks.Stacks[s] != null)
				continue;
			
			if (s != 0 && StackablePanelStacks.Stacks[s - 1] == null)
				continue; // ignore if lower stack is empty so it get's filled first

			_stackId = s;
			StackablePanelStacks.Stacks[s] = this;

			if (s - 1 >= 0)
				maxZOffset = StackablePanelStacks.Stacks[s - 1].transform.localPosition.z;
			
			break;
		}

		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			maxZOffset = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z,
				maxZOffset);
		}

		// Clamps the base z to -500 or lower, even when no panel sits below.
		if (maxZOffset > -500)
			maxZOffset = -500;

		if (_animateTween != null && _animateTween.state == TweenState.Running)
			_animateTween.destroy();

		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Each stack level moves the overlay a further 50 along negative z. For example, base -500
		// with _stackId 1 and offset 0 gives z = -600.
		transform.localPosition = new Vector3(0f, 0f, maxZOffset - (_stackId + 1) * 50f + offset);

		_readyText.gameObject.SetActive(false);

		// Completes any running fade before the new fade-in tween replaces _faderTween.
		if (_faderTween != null && _faderTween.state == TweenState.Running)
			_faderTween.complete();

		_faderTween = SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, FadeInTime, 0.0f, 1.0f); 
		StartCoroutine(WaitForGoAheadCoroutine());
		StartCoroutine(WaitAndShowTipsCoroutine());

		// Uses whole seconds of play time. For example, Time.time 37.8 with MaxUnitNumShown 10
		// gives unit 7.
		int randomUnitIndex = ((int)Time.time) % LoadSpinnerDialogPanel.MaxUnitNumShown;

		Sprite unitSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(randomUnitIndex);

		_unitSprite.sprite = unitSprite;
	}

	public override void AnimateOut(bool setInactive = false)
	{
		if (!_isShowing) 
			return;


		_isShowing = false;

		// Frees the slot before _stackId is reset, because the index is needed to find it.
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;

		transform.parent = null;
		transform.localPosition = new Vector3(-2000, -2000, 0);

		_highlightReadyPS.Stop();

		// Halts both coroutines, so a pending tip is never created and the continue wait ends.
		StopAllCoroutines();

		Destroy(_instantiatedGO);

		if (_faderTween != null && _faderTween.state == TweenState.Running)
			_faderTween.complete();
	
		
		_faderTween = SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0f, 0.0f); 


	}

	IEnumerator WaitAndShowTipsCoroutine()
	{
		// The tip appears halfway through the background fade-in.
		yield return new WaitForSeconds(FadeInTime / 2);

		// Cycles prefabs with the shared counter. For example, _indexer 1003 with 4 prefabs picks
		// prefab 3, and the next overlay picks prefab 0.
		_instantiatedGO = Instantiate(_tipPrefabs[_indexer % _tipPrefabs.Length]) as GameObject;
		_indexer++;
		_instantiatedGO.transform.parent = _tipsDisplayRootTransform;
		_instantiatedGO.transform.localPosition = Vector3.zero;

		// Only prefabs that carry a SceneTransitionTipsBase get Initialise called.
		var tip = _instantiatedGO.GetComponent<SceneTransitionTipsBase>();
		if (tip != null)
		{
			tip.Initialise();
		}
	}

	IEnumerator WaitForGoAheadCoroutine()
	{
		// Start time for the minimum display time checked after loading.
		var startTime = Time.realtimeSinceStartup;

		while (!AllowSceneChange)
		{

			// The dots change every 0.4 s. For example, 1.3 s × 2.5 = 3.25, floored to 3, gives
			// "Loading...".
			int extraDots = Mathf.FloorToInt(Time.realtimeSinceStartup * 2.5f) % 4;

			if (extraDots == 0)
				_indicatorText.text = "Loading";
			else if (extraDots == 1)
				_indicatorText.text = "Loading.";
			else if (extraDots == 2)
				_indicatorText.text = "Loading..";
			else
				_indicatorText.text = "Loading...";

			yield return null;
		}

		// The load starts only once AllowSceneChange is true.
		var asyncOp = Application.LoadLevelAsync(SceneToLoad);
		// load the scene but don't activate

		asyncOp.allowSceneActivation = false;

		// Both conditions must hold: the load is nearly done, and at least FadeInTime + 1.5 s have
		// passed (3 s with the default FadeInTime).
		while (asyncOp.progress < 0.85f || Time.realtimeSinceStartup - startTime < FadeInTime + 1.5f)
		{
			int extraDots = Mathf.FloorToInt(Time.realtimeSinceStartup * 2.5f) % 4;

			if (extraDots == 0)
				_indicatorText.text = "Loading";
			else if (extraDots == 1)
				_indicatorText.text = "Loading.";
			else if (extraDots == 2)
				_indicatorText.text = "Loading..";
			else
				_indicatorText.text = "Loading...";

			yield return null;
		}

		// Without AllowPause the overlay skips the tap step and fades out straight away.
		if (AllowPause)
		{
			_readyText.gameObject.SetActive(true);
			_highlightReadyPS.Play();
			_indicatorText.gameObject.SetActive(false);

			_indicatorText.text = "Tap to Continue";

			tk2dUIAudioManager.Instance.Play(_readySfx);

			// Waits for a press and then for the release, so the scene switches only after the
			// finger lifts.
			while (!_continueBtn.IsPressed)
			{
				yield return null;
			}

			while (_continueBtn.IsPressed)
			{
				yield return null;
			}
		}

		// Activation is deferred until the camera fade-out callback, so the new scene appears
		// behind a dark screen.
		FadeCamera.FadeOut(0.1f, () =>
		{
			asyncOp.allowSceneActivation = true;
		});
	}
}
