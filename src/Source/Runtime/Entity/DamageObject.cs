using UnityEngine;

/// <summary>
/// One hit: who deals it to whom, where, and for how much. Skills and statuses adjust AdditionalDmg on the
/// way (BeforeDamageTarget, BeforeTakingDamage...); the target loses OriginalDmg + AdditionalDmg HP.
/// </summary>
public class DamageObject {
  public UnitEntity Target;
  public UnitEntity Originator;
  public Vector2 WorldPos;
  public DamageType DamageType;

  /// <summary>
  /// Element of the hit; null takes the originator's (or the target's) element
  /// </summary>
  public ElementEnum? Element;

  public int OriginalDmg;
  public int AdditionalDmg;

  /// <summary>
  /// Element advantage: Water beats Fire, Fire beats Nature, Nature beats Water, and Light and Dark beat
  /// each other (UnitEntity.IsWeakToElement). A hit on an element it beats deals 50% more; a hit on an element
  /// that beats it deals 50% less.
  /// </summary>
  public static int CalculateAdditionalDamageFromElemToElem(int dmg, ElementEnum from, ElementEnum to) {
    if (Beats(from, to)) {
      return dmg / 2;
    }
    if (Beats(to, from)) {
      return -(dmg / 2);
    }
    return 0;
  }

  private static bool Beats(ElementEnum from, ElementEnum to) {
    switch (from) {
      case ElementEnum.Water:
        return to == ElementEnum.Fire;
      case ElementEnum.Fire:
        return to == ElementEnum.Nature;
      case ElementEnum.Nature:
        return to == ElementEnum.Water;
      case ElementEnum.Light:
        return to == ElementEnum.Dark;
      case ElementEnum.Dark:
        return to == ElementEnum.Light;
    }
    return false;
  }
}
