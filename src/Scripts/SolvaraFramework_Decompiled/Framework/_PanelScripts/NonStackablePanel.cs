/*
 * Base for full-screen panels of which only one shows at a time, tracked in
 * NonStackablePanelCurrentDisplay. Showing one slides it in from the right with GoKit and sends
 * the previous panel out first, delaying its own slide by that exit's length. Hiding slides it
 * away, then deactivates or destroys it. The foreground transform is tweened when set, otherwise
 * the panel itself, and an optional background fader fades alongside.
 */
using UnityEngine;

public abstract class NonStackablePanel<T> : SolvaraMonoSingletonPanel<T> where T : SolvaraMonoSingletonPanel<T> {
	[SerializeField] Transform		_foregroundTransform; //If alternate transform is to be manipulated. Would be manipulate the main foreground base if null.
	[SerializeField] tk2dSprite		_backgroundFader;

	protected Tween					_animateTween;
	protected Tween					_fadeTween;

	#region Properties and Associated Private Fields
	/// <summary>
	/// Length of the running slide tween, or 0 when none is running.
	/// </summary>
	public float TweenDuration {
		get {
			if(_animateTween != null && _animateTween.state == TweenState.Running) {
				return _animateTween.duration;
			}

			return 0.0f;
		}
	}
	#endregion

	#region Public Class Methods
	public override void AnimateIn(float offset = 0.0f) {
		if(_isShowing) {
			return;
		}

		gameObject.SetActive(true);
		// This panel is registered before the previous one animates out, so that panel's
		// AnimateOut sees it is no longer current and leaves the slot alone.
		PanelBase currentDisplayedPanel = NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
		NonStackablePanelCurrentDisplay.CurrentDisplayedPanel = this;

		float animateInDelay = 0.0f;
		if(currentDisplayedPanel != null) {
			// The 0.3 delay matches the 0.3 s exit slide, so this panel enters as the old one
			// finishes leaving.
			animateInDelay = 0.3f;
			currentDisplayedPanel.AnimateOut(true);
		}
		_isShowing = true;
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.UnstackablePanelAnchor.transform;

		Transform tweenTarget;
		if(_foregroundTransform) {
			transform.localPosition = Vector3.zero;
			tweenTarget = _foregroundTransform;
		}
		else {
			tweenTarget = transform;
		}

		// Starts 1080 to the right and tweens to x 0 over 0.7 s; z moves from -150 to -100, both
		// plus offset.
		tweenTarget.localPosition = new Vector3(1080.0f, 0, -150.0f + offset);

		// A running tween is stopped first so two tweens don't drive the same transform.
		if(_animateTween != null && _animateTween.state == TweenState.Running) {
			_animateTween.destroy();
		}
		_animateTween = Go.to(tweenTarget, 0.7f, new TweenConfig().localPosition(new Vector3(0, 0, -100.0f + offset), false).setEaseType(EaseType.QuintOut).setDelay(animateInDelay));
		
		if(_backgroundFader != null) {
			if(_fadeTween != null && _fadeTween.state == TweenState.Running) {
				_fadeTween.destroy();
			}
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.5f, 0.0f, 0.85f);
		}
	}

	/// <summary>
	/// Does nothing when hidden. The slide is relative: 1200 units right of the current position,
	/// over 0.3 s.
	/// </summary>
	public override void AnimateOut(bool setInactiveAfterAnimateOut = true) {
		if(!_isShowing) {
			return;
		}

		_isShowing = false;
		if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel == this) {
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel = null;
		}
		
		if(_animateTween != null && _animateTween.state == TweenState.Running) {
			_animateTween.destroy();
		}
		Transform tweenTarget = _foregroundTransform;
		if(tweenTarget == null) {
			tweenTarget = transform;
		}
		_animateTween = Go.to(tweenTarget, 0.3f, new TweenConfig().localPosition(new Vector3(1200, 0, 0), true).setEaseType(EaseType.QuadOut));

		// Unparenting happens only after the tween completes, and deactivating or destroying only
		// when setInactiveAfterAnimateOut is true.
		_animateTween.setOnCompleteHandler((obj) => {
			transform.parent = null;
			_animateTween = null;

			if(setInactiveAfterAnimateOut) {
				if(DestroyAfterAnimateOut) {
					Destroy(gameObject);
				}
				else {
					gameObject.SetActive(false);
				}
			}
		});

		if(_backgroundFader != null) {
			if(_fadeTween != null && _fadeTween.state == TweenState.Running) {
				_fadeTween.destroy();
			}
			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.7f, 0.0f);
		}
	}
	#endregion
}
