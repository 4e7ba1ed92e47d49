/*
 * Gives the unit a level-scaled chance to answer an incoming hit by firing a homing projectile
 * back at whoever caused it. Init seeds a random stream for this unit and hooks the unit's
 * before-damage event. Each reflected hit spawns a pooled projectile that carries the incoming
 * damage, adds it to a list and shows a toast. IsActive reports whether any of those projectiles
 * is still active, and it clears the list once none is.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReflectDamagePS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    public HomingProjectileEntity HomingProjectilePrefab;
    UnityRandom _random;

    /// <summary>
    /// Projectiles launched by reflection. IsActive reads this list and empties it.
    /// </summary>
    List<HomingProjectileEntity> _activeProjectiles = new List<HomingProjectileEntity>(8);

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // The chance grows linearly from level 1. With PercentageChance 0.1 and ChanceGain 0.05,
        // level 3 gives 0.2, which is shown as "20%".
        return string.Format("{0} chance to reflect enemy attacks.",(PercentageChance + ChanceGain*(skillLvl - 1))
            .ToString("#0.#%"));
    }

    public override bool IsActive
    {
        get
        {
            for (int i = 0; i < _activeProjectiles.Count; i++)
            {
                if (_activeProjectiles[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            // This is reached only when every tracked projectile is inactive, so stale entries are
            // dropped.
            _activeProjectiles.Clear();
            return false;
        }
    }

    private int _reflectDmg;

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Seeding with the unit index plus the match seed gives each unit its own repeatable
        // sequence of rolls.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.BeforeTakingDamage += (DamageObject obj) =>
        {
            // A hit with no originator has nothing to aim at, and PS damage is never reflected.
            if (obj.Originator == null || obj.DamageType == DamageType.PS)
            {
                return;
            }

            if (_random.Range(0f, 1f) < PercentageChance + ChanceGain * (skillLvl - 1))
            {
                // The reflected amount is the full incoming damage: the base plus any bonus added
                // before this point.
                int dmg = obj.OriginalDmg + obj.AdditionalDmg;

                if (obj.Originator == null) { return; }
                Vector2 dir = (Quaternion.AngleAxis(0f, Vector3.forward) *
                               (obj.Originator.transform.position - _unitEntity.transform.position).normalized);

                GameObject projGO = ObjectPoolManager.InstantiateGO(HomingProjectilePrefab.gameObject,
                    _unitEntity.transform.position, Quaternion.identity);
                HomingProjectileEntity proj = projGO.GetComponent<HomingProjectileEntity>();
                // The projectile starts at this unit, heads toward the originator along dir, and
                // is tagged as FS damage.
                proj.Init(_unitEntity, obj.Originator, dir, 650f, dmg, 30f, 60f, true, 0f, false, DamageType.FS);
                proj.ActivateOthersFS = false;

                _activeProjectiles.Add(proj);

                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "REFLECT",
                    SolvaraColor.Reflect1, SolvaraColor.Reflect2, 0.75f);
            }
        };
    }
}
