/*
 * Fills the starting-unit detail view. It sets the name and portrait, then a stats pane with
 * placeholder values of the balanced attribute type. It then stacks up to three skill panes below
 * the stats pane. A running height places each pane and finally sets the scrollable length.
 */
using UnityEngine;

public class InitialUnitSelectionPanelScrollItem : SolvaraMonoBehaviour
{
	[SerializeField] TMPro.TextMeshPro _nameTextMesh;
	[SerializeField] SpriteRenderer _babyFormSprite;
	[SerializeField] UnitStatsPane _statsPane;
	[SerializeField] UnitDescriptionPanelSkillNStatusScrollItem _ssSkillPane;
	[SerializeField] UnitDescriptionPanelSkillNStatusScrollItem _fsSkillPane;
	[SerializeField] UnitDescriptionPanelSkillNStatusScrollItem _psSkillPane;
	[SerializeField] tk2dUIScrollableArea _scrollableArea;

	public void UpdateUI(int unitNum, int evolvedUnitNum)
	{
		UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitNum);

		_nameTextMesh.text = unitData.Name;
		_babyFormSprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(unitNum);

		// sets and resizes the description pane to 'balanced' type placeholders
		_statsPane.UpdateUI(unitData, AttributeTypeEnum.Balance, 1, 0, 0, 0, 0, 0);
		Vector3 curPos = _statsPane.transform.localPosition;
		Vector2 size = _statsPane.BackgroundSlicedSprite.dimensions;
		// The stats background is 180 plus the lore text height; for lore 100 high it is 280.
		size.y = 180 + Utility.CalculateTextHeight(_statsPane.LoreTextMesh, _statsPane.LoreTextMesh.text);
		_statsPane.BackgroundSlicedSprite.dimensions = size;

		// Continuing that example, the first shown pane goes at y -300. A pane 150 high moves the
		// next one to -460, since each adds its height plus 10.
		float runningHeight = _statsPane.BackgroundSlicedSprite.dimensions.y + 20;


		// set ss
		if(unitData.SS.Length > 1)
		{
			_ssSkillPane.gameObject.SetActive(true);

			_ssSkillPane.UpdateUI(SkillType.ss, unitData.SS, 1, false);

			curPos.y = -runningHeight;
			// Each pane keeps the stats pane's x and z; only y changes.
			_ssSkillPane.transform.localPosition = curPos;
			runningHeight += _ssSkillPane.Background.dimensions.y + 10;
		}
		else
		{
			_ssSkillPane.gameObject.SetActive(false);
		}

		// set fs
		if(unitData.FS.Length > 1)
		{
			_fsSkillPane.gameObject.SetActive(true);

			_fsSkillPane.UpdateUI(SkillType.fs, unitData.FS, 1, false);

			curPos.y = -runningHeight;
			_fsSkillPane.transform.localPosition = curPos;
			runningHeight += _fsSkillPane.Background.dimensions.y + 10;
		}
		else
		{
			_fsSkillPane.gameObject.SetActive(false);
		}

		// set ps
		if(unitData.Passives.Length > 0)
		{
			_psSkillPane.gameObject.SetActive(true);

			_psSkillPane.UpdateUI(SkillType.ps, unitData.Passives[0], 1, false);

			curPos.y = -runningHeight;
			_psSkillPane.transform.localPosition = curPos;
			runningHeight += _psSkillPane.Background.dimensions.y + 10;
		}
		else
		{
			_psSkillPane.gameObject.SetActive(false);
		}


		_scrollableArea.ContentLength = runningHeight;
	}
}
