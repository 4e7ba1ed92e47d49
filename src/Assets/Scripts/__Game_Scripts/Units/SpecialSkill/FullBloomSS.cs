/*
 * Fires a level-scaled number of Spore Bursts at random spots on the field, reusing the settings
 * of a separately loaded Spore Burst skill asset. Init seeds a per-unit random source, loads and
 * initialises that asset, and pools its explosion prefab. Activate starts a fixed-update coroutine
 * that locks input, spawns each burst's shots as explosions with staggered delays, then unlocks
 * input and deactivates.
 */
using System.Collections;
using UnityEngine;

public class FullBloomSS : SpecialSkillBase
{
    public int NumOfSporeBurst = 5;
    public int BurstGainPerLvl;
    public string SporeBurstFSSOName;
    
    private SporeBurstFS _sporeBurst;
    /// <summary>
    /// Seeded from the unit index plus the setup's random seed, so the same setup and unit give the
    /// same sequence of burst positions.
    /// </summary>
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Release " + (NumOfSporeBurst + BurstGainPerLvl * (skillLvl - 1)) + " Spore Bursts at random locations.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        _sporeBurst = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, SporeBurstFSSOName) as SporeBurstFS;
        // The loaded skill is initialised at level 1 and is only used as a source of prefab,
        // damage and timing settings.
        _sporeBurst.Init(unitEntity, 1);

        // Pools one explosion per burst; each burst can spawn several shots, so the pool may need
        // to grow.
        ObjectPoolManager.CreatePool(_sporeBurst.ExplosionPrefab.gameObject, NumOfSporeBurst + BurstGainPerLvl * (_skillLvl - 1));
    }

    public override void Activate()
    {
        base.Activate();
        // When the asset is missing, the method returns without starting the coroutine or calling
        // Deactivate.
        if (_sporeBurst == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Full Bloom Error. Unit does not have Spore burst FS attached");
            }
            return;
        }
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        
        // For example NumOfSporeBurst 5, BurstGainPerLvl 2 at level 3 gives 9 bursts.
        var numOfBursts = NumOfSporeBurst + BurstGainPerLvl * (_skillLvl - 1);

        for (int i = 0; i < numOfBursts; i++)
        {
            // Waits only between bursts, not before the first; time is summed from fixed steps
            // until it passes 0.35 seconds, about 18 steps at a 0.02 step.
            if (i > 0)
            {
                float timePassed = 0;
                while (timePassed <= 0.35f)
                {
                    yield return null;
                    timePassed += Time.fixedDeltaTime;
                }
            }

            // The burst point is random within a fixed box offset by the field's position, placed
            // on the creep unit layer for depth; every shot of that burst uses this point.
            var burstPos = new Vector3(_random.Range(155, 900) + SolvaraMonoSingleton<GameField>.Instance.transform.position.x, _random.Range(250, 1200) + SolvaraMonoSingleton<GameField>.Instance.transform.position.y, LayerGuide.CREEP_UNITS_Z_POS);

            for (int j = 0; j < _sporeBurst.NumberOfShots; j++)
            {
                if (j > 0)
                {
                    float timePassed = 0;
                    while (timePassed <= _sporeBurst.DelayBetweenShots)
                    {
                        yield return null;
                        timePassed += Time.fixedDeltaTime;
                    }
                }

                // If the caster is gone, the remaining shots of this burst are skipped, and the
                // outer loop still moves to the next burst.
                if (_unitEntity == null)
                {
                    break;
                }

                if (_sporeBurst.ActivateSkillSfx != null)
                {
                    tk2dUIAudioManager.Instance.Play(_sporeBurst.ActivateSkillSfx);
                }

                var go = ObjectPoolManager.InstantiateGO(_sporeBurst.ExplosionPrefab.gameObject, burstPos, Quaternion.identity);
                var explosion = go.GetComponent<ExplosionEntity>();

                if (_sporeBurst.OnInitialiseFSProjectile != null)
                {
                    _sporeBurst.OnInitialiseFSProjectile(explosion);
                }

                // Damage is recalculated from the caster's current ATK for every shot, using the
                // loaded skill's percentage.
                explosion.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, _sporeBurst.PercentageOfUnitAttack, _unitEntity);
                explosion.NumberOfHits = _sporeBurst.NumberOfHitsPerShot;
                explosion.DelayBetwHits = _sporeBurst.DelayBetweenHits;
                // Set before Init so the explosion does not trigger other units' skills.
                explosion.ActivateOthersFS = false;
                explosion.Init(_unitEntity, _sporeBurst.Radius);
                // Visual intensity is set after Init, and each explosion gets its own value.
                explosion.VisualIntensity = _sporeBurst.VisualIntensity;
            }
        }

        // Input unlocks and the skill deactivates only after all bursts and shots have been
        // spawned.
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        Deactivate();
    }
}
