using UnityEngine;
using System.Collections;

/// <summary>
/// The playing field of CoreGameScene. Units, creeps and deposits are its children, placed in its local space
/// (0,0 at the bottom left, FIELD_WIDTH x FIELD_HEIGHT). It holds the walls that units bounce on, the
/// background and the touch area that CoreGameInputController drags on.
/// </summary>
public class GameField : SolvaraMonoSingleton<GameField>
{
	private static readonly float FIELD_WIDTH = 1080f;
	private static readonly float FIELD_HEIGHT = 1340f;
	public static readonly float BgTweenDuration = 1.2f;

	private static readonly float WALL_THICKNESS = 1000f;
	private static readonly float BG_Z_POS = 10f;
	private static readonly float UI_ITEM_Z_POS = 500f;

	/// <summary>
	/// Touch area of the whole field
	/// </summary>
	public tk2dUIItem GameFieldUIItem;

	private WallEntity[] _walls = new WallEntity[0];
	private GameObject _background;
	private AbstractTween _shakeTween;

	/// <summary>
	/// Builds the four walls around the field and sizes the touch area to the field
	/// </summary>
	public void Initialise() {
		_walls = new WallEntity[] {
			CreateWall("WallLeft", new Vector2(-WALL_THICKNESS / 2, FIELD_HEIGHT / 2), new Vector2(WALL_THICKNESS, FIELD_HEIGHT + WALL_THICKNESS * 2), new Vector2(1, 0)),
			CreateWall("WallRight", new Vector2(FIELD_WIDTH + WALL_THICKNESS / 2, FIELD_HEIGHT / 2), new Vector2(WALL_THICKNESS, FIELD_HEIGHT + WALL_THICKNESS * 2), new Vector2(-1, 0)),
			CreateWall("WallBottom", new Vector2(FIELD_WIDTH / 2, -WALL_THICKNESS / 2), new Vector2(FIELD_WIDTH + WALL_THICKNESS * 2, WALL_THICKNESS), new Vector2(0, 1)),
			CreateWall("WallTop", new Vector2(FIELD_WIDTH / 2, FIELD_HEIGHT + WALL_THICKNESS / 2), new Vector2(FIELD_WIDTH + WALL_THICKNESS * 2, WALL_THICKNESS), new Vector2(0, -1))
		};

		GameFieldUIItem.transform.parent = transform;
		GameFieldUIItem.transform.localPosition = new Vector3(FIELD_WIDTH / 2, FIELD_HEIGHT / 2, UI_ITEM_Z_POS);
		BoxCollider touchArea = GameFieldUIItem.gameObject.AddComponent<BoxCollider>();
		touchArea.size = new Vector3(FIELD_WIDTH, FIELD_HEIGHT, 1f);
	}

	private WallEntity CreateWall(string name, Vector2 center, Vector2 size, Vector2 pushAxis) {
		GameObject go = new GameObject(name);
		go.transform.parent = transform;
		go.transform.localPosition = new Vector3(center.x, center.y, 0f);
		WallEntity wall = go.AddComponent<WallEntity>();
		BoxCollider col = go.AddComponent<BoxCollider>();
		col.size = new Vector3(size.x, size.y, 200f);
		col.isTrigger = true;
		wall.TriggerCollider = col;
		wall.PushAxis = pushAxis;
		return wall;
	}

	/// <summary>
	/// Returns the wall that has this collider
	/// </summary>
	public WallEntity GetColliderWallEntity(Collider other) {
		for (int i = 0; i < _walls.Length; i++) {
			if (other == _walls[i].TriggerCollider || other == _walls[i].NonTriggerCollider) {
				return _walls[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Shows the background prefab "backgrounds/{bgPrefab}" at once
	/// </summary>
	public void SetBackground(string bgPrefab) {
		if (_background != null) {
			Destroy(_background);
		}
		_background = CreateBackground(bgPrefab);
	}

	/// <summary>
	/// Fades the background prefab "backgrounds/{bgPrefab}" in over the current one, in BgTweenDuration
	/// </summary>
	public void TweenToNewBackground(string bgPrefab) {
		GameObject oldBackground = _background;
		_background = CreateBackground(bgPrefab);
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_background, BgTweenDuration, 0f, 1f);
		if (oldBackground != null) {
			StartCoroutine(DestroyAfterDelayCoroutine(oldBackground, BgTweenDuration));
		}
	}

	private GameObject CreateBackground(string bgPrefab) {
		GameObject bg = Instantiate(Resources.Load("backgrounds/" + bgPrefab)) as GameObject;
		bg.transform.parent = transform;
		bg.transform.localPosition = new Vector3(0f, 0f, BG_Z_POS);
		return bg;
	}

	private IEnumerator DestroyAfterDelayCoroutine(GameObject go, float delay) {
		yield return new WaitForSeconds(delay);
		Destroy(go);
	}

	/// <summary>
	/// Shakes the field by up to magnitude units
	/// </summary>
	public void ShakeField(float magnitude) {
		CancelShake();
		_shakeTween = Go.to(transform, 0.4f, new TweenConfig().shake(new Vector3(magnitude, magnitude, 0), ShakeType.Position));
	}

	/// <summary>
	/// Stops the shake and puts the field back in place
	/// </summary>
	public void CancelShake() {
		if (_shakeTween != null && _shakeTween.state != TweenState.Complete) {
			_shakeTween.complete();
		}
		_shakeTween = null;
	}
}
