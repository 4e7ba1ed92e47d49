/*
 * Base for popup panels that stack over each other and over the current non-stackable panel.
 * AnimateIn claims the next free slot in StackablePanelStacks and sets the panel 50 units further
 * along negative z per stack level. It then scales the foreground up while fading the background
 * in. AnimateOut frees the slot and plays the reverse, then parks and deactivates or destroys the
 * object when the animation ends.
 */
using UnityEngine;

public abstract class StackablePanel<T> : SolvaraMonoSingletonPanel<T> where T : SolvaraMonoSingletonPanel<T> {
	[SerializeField] protected tk2dBaseSprite			_backgroundFader;
	[SerializeField] protected Transform				_foregroundTransform; //If alternate transform is to be manipulated. Would be manipulate the main foreground base if null.

	protected AbstractTween								_animateTween;

	protected int										_stackId = -1;

	#region Public Class Methods
	public override void AnimateIn(float offset = 0.0f) {
		if(_isShowing) {
			return;
		}
		_isShowing								= true;

		float lastStackZPos						= 0.0f;
		// Scans from the top down for the empty slot whose lower neighbour is filled, that is, the
		// first free slot above the filled ones. With slots 0 and 1 filled it stops at 2 and takes
		// slot 1's z; with all slots empty it takes slot 0 and keeps z at 0.
		for(int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--) {
			if(StackablePanelStacks.Stacks[i] == null) {
				if(i == 0 || StackablePanelStacks.Stacks[i - 1] != null) {
					_stackId					= i;
					StackablePanelStacks.Stacks[i] = this;
					if(i - 1 >= 0) {
						lastStackZPos			= StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
					}
					break;
				}
			}
		}

		// The base z stays at or below the current non-stackable panel's z, and never above -500.
		if(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null) {
			lastStackZPos						= Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, lastStackZPos);
		}

		if(lastStackZPos > -500.0f) {
			lastStackZPos						= -500.0f;
		}

		if(_animateTween != null && _animateTween.state == TweenState.Running) {
			_animateTween.destroy();
		}

		gameObject.SetActive(true);
		transform.parent						= SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Example: base -500 and stack id 2 give -500 - 3 * 50 = -650, plus offset.
		transform.localPosition					= new Vector3(0, 0, lastStackZPos - (_stackId + 1) * 50.0f + offset);

		if(_foregroundTransform != null) {
			_foregroundTransform.localScale		= new Vector3(0.01f, 0.01f, 0.01f);
		}

		// Both tweens are inserted at time 0, so the fade and the scale from 0.01 to 1 run
		// together over 0.35 s.
		TweenFlow intro							= new TweenFlow();
		
		if(_backgroundFader != null) {
			intro.insert(0.0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.35f, 0.0f, 0.75f));
		}

		if(_foregroundTransform != null) {
			intro.insert(0.0f, Go.to(_foregroundTransform, 0.35f, new TweenConfig().scale(1.0f, false).setEaseType(EaseType.QuintOut)));
		}

		intro.play();

		_animateTween							= intro;
	}

	public override void AnimateOut(bool setInactive = false) {
		if(!_isShowing) {
			return;
		}
		_isShowing								= false;

		// The slot is freed at once, so a panel opened during the exit animation can take it.
		StackablePanelStacks.Stacks[_stackId]	= null;
		_stackId								= -1;

		transform.parent						= null;

		TweenFlow outro							= new TweenFlow();

		if(_backgroundFader != null) {
			outro.insert(0.0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.35f, 0.0f));
		}

		if(_foregroundTransform != null) {
			outro.insert(0.0f, Go.to(_foregroundTransform, 0.35f, new TweenConfig().scale(0.0f, false).setEaseType(EaseType.QuintOut)));
		}

		outro.play();

		// The !_isShowing check skips cleanup if AnimateIn ran again before the outro ended.
		// Otherwise the object moves to -2000, -2000 and is destroyed, deactivated, or left active
		// when _doNotDeactivateAfterAnimateOut is set.
		outro.setOnCompleteHandler((obj) => {
			if(transform && !_isShowing) { //If transform is null, the object is destroyed.
				transform.localPosition			= new Vector3(-2000, -2000, 0);

				if(DestroyAfterAnimateOut) {
					Destroy(gameObject);
				}
				else {
					if(!_doNotDeactivateAfterAnimateOut) {
						gameObject.SetActive(false);
					}
				}
			}
		});

		_animateTween							= outro;
	}
	#endregion
}
