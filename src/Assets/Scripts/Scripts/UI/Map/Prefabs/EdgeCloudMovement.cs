/*
 * Every five seconds eases the object, with a sine curve, toward a random local x/y point within
 * 50 units of the origin, keeping its z.
 */
using UnityEngine;
using System.Collections;

public class EdgeCloudMovement : SolvaraMonoBehaviour {

	void OnEnable () 
	{
		StartCoroutine(ShakeTransformCoroutine());
	}

	IEnumerator ShakeTransformCoroutine()
	{
		while (true) 
		{
			Vector3 pos = Random.insideUnitCircle * 50;
			pos.z = transform.localPosition.z;
			Go.to(transform, 5.0f, new TweenConfig().localPosition(pos, false).setEaseType(EaseType.SineInOut));
			yield return new WaitForSeconds(5.0f);
		}
	}
}
