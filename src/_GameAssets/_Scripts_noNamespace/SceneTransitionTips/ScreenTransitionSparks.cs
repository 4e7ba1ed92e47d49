/*
 * Fills UnitSprites, in order, with the portraits of four fixed unit numbers, keeping the existing
 * sprite wherever no portrait loads.
 */
using UnityEngine;

public class ScreenTransitionSparks : SceneTransitionTipsBase
{
	
	public SpriteRenderer[] UnitSprites;

	public override void Initialise()
	{
		int[] units = 
		{
			146, 149, 152, 158
		};

		// UnitSprites needs at least four entries, one per unit number.
		for (int i = 0; i < units.Length; i++)
		{
			Sprite newSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(units[i]);
			if (newSprite != null)
				UnitSprites[i].sprite = newSprite;
		}
	}
}
