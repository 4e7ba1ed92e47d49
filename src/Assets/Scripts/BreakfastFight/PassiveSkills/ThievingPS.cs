/*
 * When this unit leaves the game with HP above zero, removes a level-scaled fraction of the coins
 * earned, rounded down. The loss is shown by a negative coin drop placed near the coin counter.
 * With 500 coins earned and a rate of 0.05, the loss is floor(25) = 25, so coinsChange is -25.
 * Units removed at zero HP take nothing.
 */
using UnityEngine;

public class ThievingPS : PassiveSkillBase {
	public CurrencyDropEffect CurrencyPrefab;
	public float PercentToSteal = 2f;
	public float GainPerLvl = 0.2f;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "Steals " + ((PercentToSteal + GainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " of the Battler's collected coins when unit runs away";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		unitEntity.OnRemoveFromGame += delegate(UnitEntity obj) {
			if (obj.CurHp > 0) {
				int coinsChange = -Mathf.FloorToInt((float)CoreGameManager.Earnings.CoinsEarned * (PercentToSteal + GainPerLvl * (skillLvl - 1)));
				// The drop is positioned from the first tk2d sprite under the parent of the coin
				// text in the bottom panel.
				Vector3 coinsIconPos = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.CoinsGainedTextMesh.transform.parent.GetComponentInChildren<tk2dSprite>().transform.position;
				GameObject go = ObjectPoolManager.InstantiateGO(CurrencyPrefab.gameObject, coinsIconPos + new Vector3(0f, 15f, -21f), Quaternion.identity);
				CurrencyDropEffect currencyDrop = go.GetComponent<CurrencyDropEffect>();
				currencyDrop.Activate(CurrencyDropEffect.CurrencyType.Coin, coinsChange, 12f);
				SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(coinsChange);
            }
        };
	}
}
