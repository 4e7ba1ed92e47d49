/*
 * Fills the battle tower rewards tab once: on tall screens it extends the bottom mask, background
 * and scroll area by 240, then places one icon per reward in the service's reward pool, reusing
 * the template for the first and cloning it for the rest.
 */
using UnityEngine;

public class BattleTowerRulesAndRewardsTab : SolvaraMonoBehaviour
{

	[SerializeField] BattleTowerRulesAndRewardsTabRewardIcon _iconTemplate;
	[SerializeField] tk2dUIScrollableArea _scrollArea;
	[SerializeField] tk2dSlicedSprite _backgroundFrame;
	[SerializeField] Transform _btmMaskTransform;
	[SerializeField] tk2dSpriteCollectionData _guiCollection;

	bool _isInitialised = false;

	public void Initialise()
	{
		// Repeated calls do nothing; the flag is set before the null-pool return, so a null pool
		// is never retried.
		if (!_isInitialised)
		{
			_isInitialised = true;

			// mask height
			if (tk2dCamera.Instance.ScreenExtents.height/tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				var position = _btmMaskTransform.localPosition;
				position.y -= 240;
				_btmMaskTransform.localPosition = position;

				var bgSize = _backgroundFrame.dimensions;
				bgSize.y += 240;
				_backgroundFrame.dimensions = bgSize;

				_scrollArea.VisibleAreaLength += 240;
			}

			
			RewardData[] rewards = SolvaraMonoSingleton<BattleTowerService>.Instance.RewardPool;

			if (rewards == null)
			{
				return;
			}

			// An empty pool skips the loop, so the template is hidden rather than left unfilled.
			if(rewards.Length <= 0)
			{
				_iconTemplate.gameObject.SetActive(false);
			}

			for(int i = 0; i < rewards.Length; i++)
			{
				// Index 0 reuses the template itself; later indices clone it under the same
				// parent.
				BattleTowerRulesAndRewardsTabRewardIcon icon = _iconTemplate;

				if(i > 0)
				{
					icon = Instantiate(_iconTemplate, _iconTemplate.transform.position, Quaternion.identity) as BattleTowerRulesAndRewardsTabRewardIcon;
					icon.transform.parent = _iconTemplate.transform.parent;
				}

				if(rewards[i].Type == RewardData.RewardTypeEnum.Unit || rewards[i].Type == RewardData.RewardTypeEnum.Shard)
				{
					// Params[0] picks the sprite collection and also serves as the sprite name.
					int unitNum = rewards[i].Params[0];
					tk2dSpriteCollectionData spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitNum);
					icon.Icon.SetSprite(spriteCollection, rewards[i].Params[0].ToString());

					icon.Btn.OnClick += delegate {
						SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<BattleTowerPanel>.Instance;
						SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
						SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = new UserUnitData { UnitNum = unitNum };

						SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0);
					};
				}
				else
				{
					icon.Icon.SetSprite(_guiCollection, rewards[i].ItemIcon);
				}

				icon.QtyTextMesh.text = string.Empty;

				string overlayIcon = rewards[i].IconOverlay;

				// Only null hides the overlay; any other value, even empty, shows it.
				if (overlayIcon == null)
				{
					icon.IconOverlay.gameObject.SetActive(false);
				}
				else
				{
					icon.IconOverlay.gameObject.SetActive(true);
					icon.IconOverlay.SetSprite(overlayIcon);
				}

				Vector3 position = icon.transform.localPosition;
				// Icons sit 120 apart, centred on zero: with 3 rewards x is -120, 0, 120.
				position.x = (120 * i) - ((rewards.Length-1)*60);
				icon.transform.localPosition = position;
				
			}
		}
	}
}
