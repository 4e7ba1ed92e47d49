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

		tk2dSpriteCollectionData refCollectionDataspr = null;

		Sprite newSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(units[0]);
		for (int i = 0; i < units.Length; i++)
		{
			if (refCollectionDataspr != null)
				UnitSprites[i].sprite = newSprite;
		}
	}
}
