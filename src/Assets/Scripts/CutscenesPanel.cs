using UnityEngine;

public class CutscenesPanel : StackablePanel<CutscenesPanel>
{
	//Childs mounting
	public tk2dSprite ScreenFader;

	public TMPro.TextMeshPro TitleTextMesh;
	public TMPro.TextMeshPro ContentTextMesh;
	public tk2dBaseSprite TextBubble;

	public SpriteRenderer[] CutsceneSprites;
	public tk2dSprite[] GUISprites;

	public ParticleSystem ShadowflameParticle;

	private bool _isInitialised = false;


	private Vector3 _offset = Vector3.zero;
	#region Childs
	public tk2dBaseSprite BackgroundFader { get { return _backgroundFader; } }
	public Transform ForegroundTransform { get { return _foregroundTransform; } }
	#endregion

	#region Overwrites
	protected override bool DestroyAfterAnimateOut
	{
		get { return false; }
	}
	#endregion

	#region Callbacks
	private void HandleBackBtnOnClick()
	{
		SolvaraMonoSingleton<CoreGameCutscenesManager>.Instance.Skip();

		AnimateOut(true);
	}
	#endregion

	#region Unity Callbacks
	public override void AnimateIn(float offset = 0)
	{
		if(_isShowing == true || SolvaraMonoSingleton<CoreGameManager>.Instance.IsLeavingGame == true)
		{
			return;
		}

		_isShowing = true;
		_doNotDeactivateAfterAnimateOut = true;
		gameObject.SetActive(true);

		// Start stacking process
		// find the next slot to stack on
		for(int i=StackablePanelStacks.Stacks.Length-1; i>=0; i--)
		{
			if(StackablePanelStacks.Stacks[i] == null)
			{
				// can stack on this
				if(i == 0 || StackablePanelStacks.Stacks[i-1] != null)
				{
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					break;
				}
			}
		}

		if(_isInitialised == false) // one time codes when instantiated
		{
			_isInitialised = true;

			// Move back btn and foreground up a tad to cater for AR's aspect ratio...
			if(tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				_offset = new Vector3(0, -155f, 0);
			}

			_backBtn.transform.position -= _offset;
			_foregroundTransform.position += _offset;
			// Cheat check to make sure we don't accidentally skip .. also to align with how the cutscenes are created...
			_backBtn.gameObject.SetActive(false);

			_backBtn.OnClick += HandleBackBtnOnClick;

			//-----Different position for Arabic language
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic) //1- arabic
			{
				TitleTextMesh.transform.localPosition += new Vector3 (0, 30, 0);
			}

			//2- TextColor --Always check
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic) //1- arabic
			{
				ContentTextMesh.color = new Color(0.05f, 0.05f, 0.05f);
			}
		}

		ScreenFader.gameObject.SetActive(false);	//reset screenFader after completion for each boss fight
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		transform.localPosition = new Vector3 (0, 0, -500 - _stackId*50 + offset);

		// reset everything before starting tween
		// reason: so that i can animate out and in without any delay from animate out to animate in continuation
		if(_foregroundTransform != null)
		{
			_foregroundTransform.localScale = Vector3.zero;
		}


		// kill tween if necessary
		if(_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}

		TweenFlow tween = new TweenFlow();

		tween.insert(0, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.7f, 0, 0.7f));

		// note i can't animate the scale of the whole panel becasue, it will not fade in since now the faders are children of th panel
		if(_foregroundTransform != null)
		{
			tween.insert(0, Go.to(_foregroundTransform, 0.5f, 
				new TweenConfig().
					scale(1).
					setEaseType(EaseType.QuintOut).
					onComplete((a) => 
					{
						_backBtn.gameObject.SetActive(true);
					})));	
		}

		tween.play();

		_animateTween = tween;
	}

	public override void AnimateOut(bool setInactive = false)
	{
		_backBtn.gameObject.SetActive(false);

		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageStart = false;
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldBeforeBossMove = false;

		base.AnimateOut(setInactive);
	}
	#endregion
}
