/*
 * Lays out a heal toast, a text label beside a heart sprite, then fades it in, floats it up and
 * fades it out before returning it to the pool. The text must be set before PlayCoroutine runs,
 * because the layout is measured from the current text.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.Serialization.Json;
using TMPro;

public class HealToastText : SolvaraMonoBehaviour
{
	public GameObject HealAmtNodeGO;
	public Transform HealAmtNodeTransform;
	public TextMeshPro HealAmtText;
	public tk2dSprite HeartSprite;

	public IEnumerator PlayCoroutine()
	{
		Vector3 pos = HeartSprite.transform.localPosition;
		// Puts the heart half the text width to the right of the node's origin.
		pos.x = Utility.CalculateTextWidth(HealAmtText, HealAmtText.text)/2;
		HeartSprite.transform.localPosition = pos;
		pos = HealAmtText.transform.localPosition;
		// Shifts the text left by half the heart's scaled width, read from boundsData[1].x of the
		// current sprite definition.
		pos.x = -HeartSprite.GetCurrentSpriteDef().boundsData[1].x * HeartSprite.scale.x/2;
		HealAmtText.transform.localPosition = pos;

		HealAmtNodeGO.SetActive(true);
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HealAmtNodeGO, 0.3f, 0,1);
		// This is a relative move, so the node rises 50 units over 1 s. The fade-out covers the
		// last 0.3 s of that rise.
		Go.to(HealAmtNodeTransform, 1.0f, new TweenConfig().localPosition(new Vector3(0,50,0), true).setEaseType(EaseType.CubicInOut));
		yield return new WaitForSeconds(0.7f);
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HealAmtNodeGO, 0.3f, 0);
		yield return new WaitForSeconds(0.3f);
		
		ObjectPoolManager.RecycleToPool(gameObject);
	}
}
