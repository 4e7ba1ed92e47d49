/*
 * Reward pop-up. Assigning Rewards fills one icon per reward, builds a line of text for each, and
 * sizes the background and OK button to the reward count. AnimateIn plays a sound and starts an
 * endless spin of the flare sprite; AnimateOut stops that spin. OK closes and deactivates the
 * panel.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public class RewardCollectionPanel : StackablePanel<RewardCollectionPanel>
{
	[SerializeField]
	private AudioClip _sfx;
	
	[SerializeField]
	private tk2dSpriteCollectionData _guiCollection;

    [SerializeField]
    private Transform _flareSpriteTransform;

    [SerializeField]
    private tk2dSlicedSprite _bgSlicedSprite;

    [SerializeField]
    private TMPro.TextMeshPro TitleTextMesh;

    [SerializeField]
    private TMPro.TextMeshPro DialogBoxText;

    [SerializeField]
    private tk2dUIItem OkBtn;

    public PanelRewardCollectionIcon[] Icons;

    private bool _isInitialised;
	private Tween _flareTween;
	
	
	
	/// <summary>
	/// value must be non-null. Rewards beyond Icons.Length get neither an icon nor a text line, but
	/// the background and button sizing still use the full value.Length.
	/// </summary>
	public RewardData[] Rewards
	{
		set
		{
			StringBuilder sb = new StringBuilder(128);
			
			// Assign value to ui
			for (int i = 0; i < Icons.Length; i++)
			{
				if (i < value.Length) // Still got rewardCollections
				{
					if (i > 0)
					{
						sb.Append("\n");
					}
					
					Icons[i].gameObject.SetActive(true);
					
					
					if (value[i].Type == RewardData.RewardTypeEnum.Unit || value[i].Type == RewardData.RewardTypeEnum.Shard)
					{
						tk2dSpriteCollectionData spritecollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(value[i].Params[0]);
						Icons[i].Icon.SetSprite(spritecollection, value[i].Params[0].ToString());
						
						if (value[i].Type == RewardData.RewardTypeEnum.Unit)
						{
							sb.Append(UnitDataService.Instance.GetLocalGameUnitData(value[i].Params[0]).Name + " x " + value[i].Qty);
						}
						else
						{
							sb.Append(UnitDataService.Instance.GetLocalGameUnitData(value[i].Params[0]).Name + " Shard x " + value[i].Qty);
						}
					}
					else
					{
						Icons[i].Icon.SetSprite(_guiCollection, value[i].ItemIcon);
						// The regex puts a space before every capital that is not at the start of
						// a word, so a type named AbCd is shown as Ab Cd.
						sb.Append(Regex.Replace(value[i].Type.ToString(), "(\\B[A-Z])", " $1") + " x " + value[i].Qty);
					}
					
					// A quantity of 1 or less leaves the count label empty.
					if (value[i].Qty > 1)
					{
						Icons[i].QtyTextMesh.text = value[i].Qty.ToString();
					}
					else
					{
						Icons[i].QtyTextMesh.text = string.Empty;
					}

                    string iconOverlay = value[i].IconOverlay;
                    if (iconOverlay == null)
                    {
                        Icons[i].IconOverlay.gameObject.SetActive(false);
                    }
                    else
                    {
                        Icons[i].IconOverlay.gameObject.SetActive(true);
                        Icons[i].IconOverlay.SetSprite(iconOverlay);
                    }

                    // pos
                    Vector3 pos = Icons[i].transform.localPosition;
                    // Icons are 136 units apart and centred, e.g. three rewards give x = -136, 0
                    // and 136.
                    pos.x = 136 * i - (value.Length - 1) * 68;
                    Icons[i].transform.localPosition = pos;

                }
				else // No more need
				{
					Icons[i].gameObject.SetActive(false);
				}
			}
			
			DialogBoxText.text = sb.ToString();

            // Because of integer division the width grows by 250 only at six or more rewards.
            // Height grows 40 per extra reward, and the OK button moves down by the same step.
            _bgSlicedSprite.dimensions = new Vector2(800 + value.Length / 6 * 250, 600 + (value.Length - 1) * 40);
            OkBtn.transform.localPosition = new Vector3(0, -185 - (value.Length - 1) * 40, OkBtn.transform.localPosition.z);
        }
	}

	#region Core methods


	public override void AnimateIn(float offset = 0.0f)
	{
		base.AnimateIn(offset);

		tk2dUIAudioManager.Instance.Play(_sfx);

		
		// One full turn every 20 seconds; -1 iterations repeats it until AnimateOut destroys it.
		_flareTween = Go.to(_flareSpriteTransform, 20, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));
		
		// Events
		if (!_isInitialised)
		{	
			_isInitialised = true;

            OkBtn.OnClick += HandleOkBtnButtonPressedEvent;
		}
	}

	public override void AnimateOut(bool setInactive = false)
	{
		if (_flareTween != null && _flareTween.state == TweenState.Running)
		{
			_flareTween.destroy();
			_flareTween = null;
		}
		
		base.AnimateOut(setInactive);
	}

	#endregion



	#region Events

	private void HandleOkBtnButtonPressedEvent()
	{
		AnimateOut(true);
	}

	#endregion

}
