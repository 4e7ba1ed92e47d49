/*
 * Shows a level-up dialog for NewLevel, which must be set before AnimateIn. It claims a slot in
 * the shared stackable panel stacks and places itself further along negative z than the stacked or
 * non-stackable panel beneath it. It compares NewLevel with the level below to report stamina and
 * team cost gains. Its particle effects start on show and are cleared on hide.
 */
using TMPro;
using UnityEngine;

public class UserLevelUpDialogPanel : StackablePanel<UserLevelUpDialogPanel>
{
	[SerializeField]
	private ParticleSystem _explodePS;

	[SerializeField]
	private ParticleSystem _backgroundPS;

	[SerializeField]
	private AudioClip _fanfareAudio;

	[SerializeField]
	private TextMeshPro _levelTextMesh;

	[SerializeField]
	private TextMeshPro _energyTextMesh;

	[SerializeField]
	private GameObject _teamCostGO;

	[SerializeField]
	private TextMeshPro _teamCostTextMesh;

	private bool _isInitialised;

	public int NewLevel { get; set; }

	public override void AnimateIn(float offset = 0.0f)
	{
		if (!_isInitialised)
		{
			_isInitialised = true;
			_backBtn.OnClick += delegate
			{
				AnimateOut(true);
			};
		}
		// A second call while the dialog is showing is ignored, so it never takes two stack slots.
		if (_isShowing)
		{
			return;
		}
		_isShowing = true;
		float newZPos = 0f;
		// Scanning from the top, it takes the first free slot whose lower neighbour is occupied
		// (or slot 0) and copies that neighbour's z. With slots 0 and 1 filled, it takes slot 2
		// and slot 1's z. If no slot is free, _stackId keeps its old value.
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null && (i == 0 || StackablePanelStacks.Stacks[i - 1] != null))
			{
				_stackId = i;
				StackablePanelStacks.Stacks[i] = this;
				if (i - 1 >= 0)
				{
					newZPos = StackablePanelStacks.Stacks[i - 1].transform.localPosition.z;
				}
				break;
			}
		}
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null)
		{
			newZPos = Mathf.Min(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.transform.localPosition.z, newZPos);
		}
		// Depth is capped at -500, then each stack level moves it 50 units further. Slot 2 with
		// depth -500 and offset 0 lands at z -650.
		if (newZPos > -500f)
		{
			newZPos = -500f;
		}
		if (_animateTween != null && _animateTween.state == TweenState.Running)
		{
			_animateTween.destroy();
		}
		gameObject.SetActive(true);
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		transform.localPosition = new Vector3(0f, 0f, newZPos - (_stackId + 1) * 50f + offset);
		_levelTextMesh.text = "Level " + NewLevel;
		// Compares the stamina cap and team cost at the previous level with the new level; a gain
		// is shown as numbers, otherwise energy reads REFILLED and the team cost row is hidden.
		int prevMaxStamina = UserCurrencies.GetMaxStaminaAtLvl(NewLevel - 1);
		int newMaxStamina = UserCurrencies.GetMaxStaminaAtLvl(NewLevel);
		if (newMaxStamina - prevMaxStamina > 0)
		{
			_energyTextMesh.text = prevMaxStamina + " To " + newMaxStamina;
		}
		else
		{
			_energyTextMesh.text = "REFILLED";
		}
		int prevTeamCost = UserData.CalculateTeamCost(NewLevel - 1);
		int newTeamCost = UserData.CalculateTeamCost(NewLevel);
		if (newTeamCost - prevTeamCost > 0)
		{
			_teamCostGO.SetActive(true);
			_teamCostTextMesh.text = "TEAM COST +" + (newTeamCost - prevTeamCost);
		}
		else
		{
			_teamCostGO.SetActive(false);
		}
		_foregroundTransform.localScale = Vector3.one;
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_backgroundFader.gameObject, 0.7f, 0f, 0.75f, null, 0f, true, EaseType.Linear);
		_explodePS.Play();
		_backgroundPS.Play();
		tk2dUIAudioManager.Instance.Play(_fanfareAudio);
		// The foreground appears after 0.7 s, but only if the panel is still showing then, so a
		// quick close does not bring it back.
		_foregroundTransform.gameObject.SetActive(false);
		ContinuationManager.Add(0.7f, delegate
		{
			if (_isShowing)
			{
				_foregroundTransform.gameObject.SetActive(true);
			}
		});
		if (GameGlobals.ActivateAnalytics)
		{
			MATSDK.MATBinding.MeasureEvent(new MATSDK.MATEvent
			{
				name = "Player_Level",
				attribute1 = NewLevel.ToString()
			});
		}
	}

	/// <summary>
	/// Acts only while the dialog is showing. The base call always receives false, whatever
	/// setInactive holds, and both particle systems are cleared and stopped.
	/// </summary>
	public override void AnimateOut(bool setInactive = false)
	{
		if (_isShowing)
		{
			base.AnimateOut(false);
			_backgroundPS.Clear();
			_backgroundPS.Stop();
			_explodePS.Clear();
			_explodePS.Stop();
		}
	}
}
