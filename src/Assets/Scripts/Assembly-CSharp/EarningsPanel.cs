/*
 * Fills a results panel from CoreGameManager.Earnings each time it animates in. It shows coins,
 * experience and gems as text, plus a small disc sprite for each captured unit in the fixed slots,
 * with the sprite chosen by the unit's rarity.
 */
using System;
using TMPro;
using UnityEngine;

public class EarningsPanel : NonStackablePanel<EarningsPanel>
{
	[SerializeField]
	private TextMeshPro _coinsTextmesh;

	[SerializeField]
	private TextMeshPro _expTextmesh;

	[SerializeField]
	private TextMeshPro _gemsTextmesh;

	[SerializeField]
	private tk2dUIItem _okBtn;

	[SerializeField]
	private tk2dSprite[] _diskSprites;

	private bool _isInitialised;

	public override void AnimateIn(float offset = 0f)
	{
		base.AnimateIn(offset);
		// The OK handler is attached only on the first show, so repeat shows don't stack handlers;
		// it opens the core game menu.
		if (!_isInitialised)
		{
			_isInitialised = true;
			_okBtn.OnClick += delegate
			{
				SolvaraMonoSingletonPanel<CoreGameMenuPanel>.Instance.AnimateIn(0f);
			};
		}
		// The "n0" format adds group separators and no decimals, so 12345 becomes 12,345 under an
		// English culture.
		_coinsTextmesh.text = CoreGameManager.Earnings.CoinsEarned.ToString("n0");
		_expTextmesh.text = CoreGameManager.Earnings.PlayerExpEarned.ToString();
		_gemsTextmesh.text = CoreGameManager.Earnings.GemsEarned.ToString();
		// Slots past the captured count are hidden, and units beyond the slot count are not shown.
		for (int i = 0; i < _diskSprites.Length; i++)
		{
			if (i < CoreGameManager.Earnings.CapturedUnits.Count)
			{
				UserUnitData userUnitData = CoreGameManager.Earnings.CapturedUnits[i];
				_diskSprites[i].gameObject.SetActive(true);
				UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
				_diskSprites[i].SetSprite("discSmall" + GameGlobals.UnitRarityToDiskSpriteNumber(localGameUnitData.Rarity));
			}
			else
			{
				_diskSprites[i].gameObject.SetActive(false);
			}
		}
	}
}
