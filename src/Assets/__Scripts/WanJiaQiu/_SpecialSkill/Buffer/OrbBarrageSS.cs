/*
 * Fires a stream of homing orbs at random enemies. Each orb deals a level-scaled share of the
 * caster's ATK plus a flat bonus per blessing of the chosen attribute. Activate reseeds the
 * generator and starts a fixed-update coroutine that blocks input and launches NumberOfOrbs
 * projectiles at least 0.05 s apart. It then waits until none of them is active before
 * deactivating and restoring input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OrbBarrageSS : SpecialSkillBase
{
    public int NumberOfOrbs;
    public float BasePercentage;
    public float PercentGainPerLvl = 0.5f;
    public AttributeEnum AttributeType;
    public int DamagePerBlessing = 10;
    public HomingProjectileEntity HomingProjectilePrefab;
    public float VisualSize;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Spawns 15 elemental orbs which home to random enemy units, each dealing " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage. +" + DamagePerBlessing + " damage per " + AttributeType.ToString().ToUpper() + " blessing.";
    }

    public override void Activate()
    {
        base.Activate();
        // Reseeded on every activation from the unit index plus the game seed, so orb targets and
        // angles repeat for the same setup.
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ReleaseOrbsCoroutine());
    }

    private IEnumerator ReleaseOrbsCoroutine()
    {
        List<HomingProjectileEntity> activeProjectiles = new List<HomingProjectileEntity>();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        for(int i = 0; i < NumberOfOrbs; i++)
        {
            // The first orb launches at once; each later one waits until more than 0.05 s of fixed
            // steps have passed.
            if (i > 0)
            {
                float t = 0f;
                while (t <= 0.05f)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            // The enemy team is re-read for every orb.
            int opposingTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
            UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(opposingTeam);
            UnitEntity target = null;
            if (targets.Length > 0)
            {
                target = targets[_random.Range(0, targets.Length)];
            }

            // Empty slots are retried up to 50 more times; if every draw lands on a null slot,
            // target stays null.
            for (int j = 0; j < 50 && target == null && targets.Length > 0; j++)
            {
                target = targets[_random.Range(0, targets.Length)];
            }

            Vector2 facing = Vector2.zero;
            // Without a target, the orb gets a random initial direction.
            if (target == null)
            {
                float angle = _random.Range(0f, 360f);
                facing = (Vector2) (Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up);
            } 
            else
            {
                //ensure the different angles initially.
                facing = (Vector2) (Quaternion.AngleAxis(i % 2 == 0 ? 135 : -135, Vector3.forward) * (target.transform.position - _unitEntity.transform.position).normalized);
            }

            GameObject go = ObjectPoolManager.InstantiateGO(HomingProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
            HomingProjectileEntity projectile = go.GetComponent<HomingProjectileEntity>();
            projectile.Init(_unitEntity, target, facing, 700f, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, BasePercentage + PercentGainPerLvl * (_skillLvl - 1), _unitEntity), 30f, 60f, true, 0f, false, DamageType.FS);
            // A flat bonus on top of the ATK-based damage: 3 blessings at a DamagePerBlessing of
            // 10 give 30.
            projectile.DirectDamageIncrease = CalculateNumOfBlessing() * DamagePerBlessing;
            projectile.VisualSize = VisualSize;
            activeProjectiles.Add(projectile);
        }

        bool hasActive = true;
        // Polls every step until no projectile GameObject is active; a pooled orb counts as
        // finished once it is deactivated.
        while(hasActive)
        {
            yield return null;
            hasActive = false;
            for(int i = 0; i < activeProjectiles.Count; i++)
            {
                if (activeProjectiles[i].gameObject.activeSelf)
                {
                    hasActive = true;
                    break;
                }
            }
        }

        Deactivate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }

    /// <summary>
    /// Reads the blessing count for AttributeType from the caster's user unit data; any other
    /// attribute returns 0.
    /// </summary>
    private int CalculateNumOfBlessing()
    {
        switch (AttributeType)
        {
            case AttributeEnum.ATK:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.AtkBless;
            case AttributeEnum.HP:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.HpBless;
            case AttributeEnum.REC:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.RecBless;
            case AttributeEnum.SPD:
                return (_unitEntity as WanJiaQiu).AssignedUserUnitData.SpdBless;
            default:
                return 0;
        }
    }
}
