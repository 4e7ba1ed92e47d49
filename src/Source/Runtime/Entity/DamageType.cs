/// <summary>
/// Source of a damage: a unit's strike, a friendship skill, a special skill, a passive skill; All matches any.
/// </summary>
public enum DamageType {
  Strike,
  FS,
  SS,
  PS,
  All
}
