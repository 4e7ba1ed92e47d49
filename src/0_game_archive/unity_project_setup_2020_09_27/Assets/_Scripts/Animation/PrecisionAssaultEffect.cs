/*
 * Plays a slash: two slash transforms sweep right to left while growing from zero width, boast
 * lines play, and the whole object fades out and is recycled after 0.4 s. No coroutine is started
 * and Play returns null, so yielding on it does not wait.
 */
using UnityEngine;

public class PrecisionAssaultEffect : MonoBehaviour
{
	public tk2dSprite SlashBtnSpriteLeft;
	public tk2dSprite SlashBtmSpriteRight;
	
	[SerializeField] ParticleSystem _boastLines;
	[SerializeField] Transform _slashTransformLeft, _slashTransformRight;

	public Coroutine Play()
	{
		_slashTransformLeft.localPosition = new Vector3(1500,0,0);
		_slashTransformLeft.localScale = new Vector3(0,1,1);
		_slashTransformRight.localPosition = new Vector3(1500,0,0);
		_slashTransformRight.localScale = new Vector3(0,1,1);
		// These are relative moves, so each slash goes from x 1500 to x 0 over 0.4 s.
		Go.to(_slashTransformLeft,  0.4f, new TweenConfig().localPosition(new Vector3(-1500,0,0), true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.4f, new TweenConfig().localPosition(new Vector3(-1500,0,0), true).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformLeft,  0.15f, new TweenConfig().scale(Vector3.one, false).setEaseType(EaseType.QuadOut));
		Go.to(_slashTransformRight, 0.15f, new TweenConfig().scale(Vector3.one, false).setEaseType(EaseType.QuadOut));
		_boastLines.Play();
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(gameObject, 0.25f, 1,0, null, 0.15f, true, EaseType.QuadIn);
		ObjectPoolManager.RecycleToPool(gameObject, 0.4f);
		return null;
	}
}
