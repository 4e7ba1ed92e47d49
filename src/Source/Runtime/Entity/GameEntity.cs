using UnityEngine;

/// <summary>
/// Base of everything on the playing field: units, walls, skill entities.
/// </summary>
public class GameEntity : MonoBehaviour {
  /// <summary>
  /// Touch area of the entity (units: press and hold to show their details)
  /// </summary>
  [SerializeField] protected tk2dUIItem _uiItem;

  /// <summary>
  /// Called by ObjectPoolManager when the entity goes back to its pool
  /// </summary>
  public virtual void OnObjPoolRecycle() {
  }
}
