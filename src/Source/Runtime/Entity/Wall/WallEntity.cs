using UnityEngine;

public class WallEntity : GameEntity {

  public Collider TriggerCollider;
  public Collider NonTriggerCollider;
  public Vector2 ReflectAxis = Vector2.one;

  /// <summary>
  /// Choose the dim you want to apply push
  /// </summary>
  public Vector2 PushAxis = new Vector2(1, 0);
}
