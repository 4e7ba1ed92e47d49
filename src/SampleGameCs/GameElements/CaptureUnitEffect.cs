/*
 * Plays the capture animation for a unit. A rarity-based disc sprite starts invisible, then after
 * half a second fades in, grows to full size and bounces down from dropHeight above. After 1.5
 * more seconds it flies along a curved three-point spline to the captured-units counter in the
 * bottom panel while turning 90 degrees, and after one more second it returns to the pool. Each
 * wait matches the length of the tweens before it.
 */
using System.Collections;
using UnityEngine;

public class CaptureUnitEffect : SolvaraMonoBehaviour
{
	[SerializeField]
	tk2dSprite _sprite;
	float _dropHeight;

	public void Activate(int rarity, float dropHeight)
	{
		// The color, scale and rotation are reset here because a pooled instance keeps the values
		// that its last run left behind.
		_sprite.color = new Color(1, 1, 1, 0);
		_sprite.scale = Vector3.zero;
		_sprite.transform.localRotation = Quaternion.identity;
		// The rarity minus 1 is clamped to 1 through 4, so rarity 1 or 2 uses discSmall1 and
		// rarity 6 uses discSmall4.
		_sprite.SetSprite("discSmall" + (Mathf.Clamp(rarity - 1, 1, 4)));
		_dropHeight = dropHeight;
		this.StartCoroutine(ActivateCoroutine());
	}

	IEnumerator ActivateCoroutine()
	{
		yield return new WaitForSeconds(0.5f);
		
		Go.to(_sprite, 1.0f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
		Go.to(_sprite, 1.0f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one)).setEaseType(EaseType.QuadOut));
		// The disc tweens from a local offset of dropHeight on y back to where it is now, with a
		// bounce.
		Go.from(transform, 1.0f, new TweenConfig().localPosition(new Vector3(0, _dropHeight, 0), true).setEaseType(EaseType.BounceOut));
		
		yield return new WaitForSeconds(1.5f);

		Vector3[] path = new Vector3[3];
		path[0] = transform.position;
		path[2] = CoreGameBtmPanel.Instance.CapturedUnitsCountTextMesh.transform.position;
		// The target takes the start's z, so the path stays in the effect's depth plane.
		path[2].z = path[0].z;
		Quaternion quart = Quaternion.AngleAxis(90, Vector3.forward);
		int sign = MyRandom.Sign;
		// The control point sits one eighth of the way along the straight line, pushed sideways by
		// a quarter of its length to a random side. For example, a start of (0,0), an end of (8,0)
		// and a sign of 1 give (1,0) + (0,2) = (1,2).
		path[1] = ((path[2]-path[0])/8) + path[0] + quart*((path[2]-path[0])/4) * sign;

		Go.to(transform, 1.0f, new TweenConfig().positionPath(new GoSpline(path)).setEaseType(EaseType.QuintIn));
		// The turn direction follows the same random sign as the curve.
		Go.to(_sprite.transform, 1.0f, new TweenConfig().localRotation(new Vector3(0, 0, sign * -90)).setEaseType(EaseType.QuintIn));

		yield return new WaitForSeconds(1.0f);

		ObjectPoolManager.RecycleToPool(this.gameObject);
	}
}
