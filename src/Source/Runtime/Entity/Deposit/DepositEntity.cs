using UnityEngine;

/// <summary>
/// A pickup on the field ("deposits/{name}" prefab). CoreGameManager spawns it at the start of a player turn,
/// CoreGameStateController saves it; the active unit that runs through it takes its effect and it goes away.
/// It also goes away after Duration player turns.
/// </summary>
public class DepositEntity : MonoBehaviour {
  /// <summary>
  /// Deposits collected in the current stage (reset by CoreGameManager)
  /// </summary>
  public static int OneStageMostBoostsCollected = 0;

  public float Radius = 50f;
  public int Duration = 3;
  public string ToastText;

  /// <summary>
  /// Show the effect on the unit instead of on the deposit
  /// </summary>
  [System.NonSerialized] public bool DoNotAnchorEffect;

  /// <summary>
  /// Extra effect in percent / 100 (ItemBoostPS), for the next activation
  /// </summary>
  [System.NonSerialized] public float Boost;

  /// <summary>
  /// Player turns left on the field
  /// </summary>
  [System.NonSerialized] public int Remaining;

  private Collider _colliderCast;

  public Collider ColliderCast { get { return _colliderCast; } }

  public void Initialise() {
    SphereCollider col = gameObject.AddComponent<SphereCollider>();
    col.radius = Radius;
    col.isTrigger = true;
    _colliderCast = col;
    Remaining = Duration;
    SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += HandleOnPlayerTurnEnd;
  }

  public void Activate(WanJiaQiu unit) {
    if (Remaining <= 0) {
      return;
    }
    Remaining = 0;
    ApplyTo(unit);
    Boost = 0;

    if (unit.TeamIndex == CoreGameManager.Setup.TeamIdx) {
      OneStageMostBoostsCollected++;
      if (OneStageMostBoostsCollected > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostBoostsCollected) {
        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostBoostsCollected = OneStageMostBoostsCollected;
      }
    }

    if (!string.IsNullOrEmpty(ToastText)) {
      SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(DoNotAnchorEffect ? unit.transform.position : transform.position, ToastText,
        SolvaraColor.ElementColor1[(int)unit.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unit.AssignedUnitData.Elem], 0.7f);
    }
    CleanUp();
  }

  /// <summary>
  /// The deposit's effect on the unit that collects it
  /// </summary>
  protected virtual void ApplyTo(WanJiaQiu unit) {
  }

  public void CleanUp() {
    Remaining = 0;
    Destroy(gameObject);
  }

  private void OnDestroy() {
    if (SolvaraMonoSingleton<CoreGameManager>.Reference) {
      SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= HandleOnPlayerTurnEnd;
    }
  }

  private void HandleOnPlayerTurnEnd() {
    Remaining--;
    if (Remaining <= 0) {
      CleanUp();
    }
  }
}
