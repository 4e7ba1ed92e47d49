/*
 * Tutorial overlay panel with its own AnimateIn that does not call the base version. It claims a
 * slot in the shared StackablePanelStacks array and applies one-time layout tweaks on its first
 * show. It then sits under the centre camera anchor at a depth set by its slot and tweens its
 * fader and foreground in together. BackgroundFader and ForegroundTransform expose base-class
 * fields to other code.
 */
using UnityEngine;

public class MainMenuTutorialPanel : StackablePanel<MainMenuTutorialPanel>
{
	public TMPro.TextMeshPro TitleTextMesh;
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro ContentTextMesh;
	public tk2dSprite PointerSprite;
	public SpriteRenderer TutorialSprite;

	private bool _isInitalised;
	private Vector3 _offset;

	public tk2dBaseSprite BackgroundFader
	{
		get { return _backgroundFader; }
	}

	public Transform ForegroundTransform
	{
		get { return _foregroundTransform; }
	}

	public override void AnimateIn(float offset = 0)
	{
		if (_isShowing) return;

		_isShowing = true;
		_doNotDeactivateAfterAnimateOut = true;
		// Takes the highest empty slot whose lower neighbour is filled, e.g. stacks [A, B, null,
		// null] give slot 2. If every slot is full, _stackId keeps its old value.
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null)
			{
				if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
				{
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					break;
				}
			}
		}

		if (!_isInitalised)
		{
			_isInitalised = true;
			// The aspect check runs only once. On screens taller than 1.75 times their width, the
			// foreground start position is shifted down 155 units.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				_offset = new Vector3(0, -155, 0);
			}

			if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
			{
				ContentTextMesh.color = new Color(0.05f, 0.05f, 0.05f);
			}

			if (PersistentDataController.Instance.User.PreferredLanguage == Language.Arabic)
			{
				NameTextMesh.transform.localPosition = NameTextMesh.transform.localPosition + new Vector3(0, 30f, 0);
			}
		}

		transform.parent = CameraAnchor.Instance.CenterAnchor.transform;
		// Each higher slot moves the panel 50 units further along negative z, e.g. slot 2 gives
		// -600 before the offset.
		transform.localPosition = new Vector3(0, 0, -500 - _stackId * 50 + offset);

		if (_foregroundTransform != null)
		{
			_foregroundTransform.localPosition = new Vector3(0f, -625f, -1f) + _offset;
			_foregroundTransform.localScale = Vector3.zero;
		}

		// A running tween is destroyed first, so two animations never fight over the same
		// transforms.
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}

		var tweenFlow = new TweenFlow();

		// Background Fader
		tweenFlow.insert(0.0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.70f, 0, 0.4f));

		// Forground
		if (_foregroundTransform != null)
		{
			tweenFlow.insert(0.0f, Go.to(_foregroundTransform, 0.5f, new TweenConfig().scale(1f, false).setEaseType(EaseType.QuintOut)));
		}

		tweenFlow.play();
		_animateTween = tweenFlow;
	}
}
