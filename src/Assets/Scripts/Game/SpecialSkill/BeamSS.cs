/*
 * Fires beam projectiles, either in a ring or aimed at enemies, over one or more waves. Init pools
 * enough beams for every shot of every wave and seeds a per-unit random generator. Activate
 * estimates when the skill will end and queues ActivateEnumerator on the fixed-update controller.
 * The enumerator disables input, picks targets when Direct is set, and spawns each beam with its
 * damage, hit count and hit delay. It then waits for the estimated end time, deactivates the skill
 * and re-enables input. Each beam reports its hits to a handler that may debuff the target, and
 * both handlers are unsubscribed when the beam cleans up.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class BeamSS : SpecialSkillBase
{
    public float Radius = 40f;
    public AudioClip ActivateSkillSfx;
    public int NumberOfHitsPerShot = 3; //each beam hits this number of times
    public int NumberOfShots = 8;
    public int NumberOfWaves = 1; //how many times every beam is shot
    public float DelayBetweenHits = 0.05f;
    public float DelayBetweenWaves = 0.5f;
    public ModifierTypeEnum DamageModifier;
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    /// <summary>
    /// Rotation of the first beam in degrees around Z; each later beam in a wave adds 360 /
    /// NumberOfShots, so 8 shots are 45° apart.
    /// </summary>
    public float AngleOffset;
    /// <summary>
    /// In Direct mode, a positive Length targets every enemy within that distance, and zero or less
    /// aims at the single closest enemy. The value is also passed to each beam's Init.
    /// </summary>
    public float Length;
    /// <summary>
    /// When set, the first beam of each wave is aimed at a chosen target instead of starting at
    /// AngleOffset.
    /// </summary>
    public bool Direct;
    public float DelayBetweenShots;
    public bool Debuff;
    public ModifierTypeEnum DebuffModifier;
    public float DebuffChance;
    public float DebuffPercent;
    public int DebuffDuration;
    public BeamProjectileEntity BeamSpritePrefab;

    /// <summary>
    /// Seeded from the unit index plus the battle seed, so debuff rolls repeat for the same setup.
    /// </summary>
    private UnityRandom _random;
    /// <summary>
    /// Time.time by which the last wave's beams are expected to finish; the enumerator waits for it
    /// before deactivating.
    /// </summary>
    private float _activeTillTime;

    /// <summary>
    /// A target candidate with its squared distance minus its squared radius, which is used for
    /// sorting.
    /// </summary>
    struct TargetData
    {
        public UnitEntity Unit;
        public float TargetDistance;
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // In Direct mode, one-shot and two-shot setups get their own wording and quote the total
        // over all hits of a shot. Any other shot count falls through to the general text.
        if (Direct)
        {
            if (NumberOfShots == 1)
                return "Aims " + NumberOfWaves + (NumberOfWaves > 1 ? " concentrated beams of light at random enemies" : " concentrated beam of light at a random enemy") + ", damaging all enemies in its path. Deals " + 
                    ((PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))) * NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";

            if (NumberOfShots == 2)
                return "Fires an energy beam at a random enemy and its opposite direction " + NumberOfWaves + (NumberOfWaves > 1 ? " times" : " time") + ", damaging all enemies in its path. Each beam deals " +
                    ((PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))) * NumberOfHitsPerShot).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " in damage.";
        }

        return "Fires " + NumberOfShots + " beams of energy " + NumberOfWaves + (NumberOfWaves > 1 ? " times" : " time") + ", searing everything in its path. Each beam deals " +
            (PercentageOfUnitAttack + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's " + DamageModifier.ToString() + " as damage " + NumberOfHitsPerShot + " times" + (Debuff ? ", each with a " + DebuffChance.ToString("#0.#%") + " chance to reduce the enemy's " + DebuffModifier.ToString() + " by " + DebuffPercent.ToString("#0.#%") : string.Empty) + ".";
    }

    public override void Activate()
    {
        base.Activate();
        // Example: 2 waves with a 0.5 s wave delay and 3 hits at 0.05 s give 0.5 + 0.3 + 0.5 = 1.3
        // s after activation.
        _activeTillTime = Time.time + ((NumberOfWaves - 1) * DelayBetweenWaves) + (NumberOfWaves * NumberOfHitsPerShot * DelayBetweenHits) + 0.5f;
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // One pooled beam for each shot in each wave, so a full activation can have all of them
        // out at once.
        ObjectPoolManager.CreatePool(BeamSpritePrefab.gameObject, NumberOfShots * NumberOfWaves, false);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    IEnumerator ActivateEnumerator()
    {
        CoreGameInputController.Instance.EnableUserInput = false;

        float angleIncrements = 360f / NumberOfShots;
        List<TargetData> targets = new List<TargetData>();

        if (Direct)
        {
            // With no range, a single slot is kept and replaced whenever a closer enemy turns up.
            // If no enemy is found, its Unit stays null and the wave loop stops at once.
            if (Length <= 0f)
            {
                targets.Add(new TargetData());
                //get the closest target
                float enemyTargetDistSqr = float.PositiveInfinity;
                UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                for (int i = 0; i < enemyUnits.Length; ++i)
                {
                    if (enemyUnits[i] == null || enemyUnits[i].transform == null)
                        continue;
                    //subtract radius away, so we get the closest unit to us starting with the unit's radius
                    float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - enemyUnits[i].Radius * enemyUnits[i].Radius;
                    if (distSqr < enemyTargetDistSqr)
                    {
                        targets[0] = new TargetData() {Unit = enemyUnits[i]};
                        enemyTargetDistSqr = distSqr;
                    }
                }   
            }
            else
            {
                float maxDist = Length * Length;
                UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                for (int i = 0; i < enemyUnits.Length; ++i)
                {
                    if (enemyUnits[i] == null || enemyUnits[i].transform == null)
                        continue;
                    //subtract radius away, so we get the closest unit to us starting with the unit's radius
                    float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - enemyUnits[i].Radius * enemyUnits[i].Radius;
                    if (distSqr < maxDist)
                    {
                        targets.Add(new TargetData() { Unit = enemyUnits[i], TargetDistance = distSqr});
                    }
                }

                // Sorts farthest first by TargetDistance. Waves then cycle through the targets by
                // waveNum % Count.
                if (targets.Count > 1)
                {
                    //sort
                    targets.Sort((x, y) => (y.TargetDistance.CompareTo(x.TargetDistance)));
                }
                else if (targets.Count == 0)
                {
                    // If nothing is in range, the code falls back to the first team slot; if that
                    // slot is null, the wave check below stops firing.
                    targets.Add(new TargetData() { Unit = enemyUnits[0] });
                }
            }
            
        }
        
        for (int waveNum = 0; waveNum < NumberOfWaves; ++waveNum)
        {
            float t = 0f;
            // Every wave after the first waits DelayBetweenWaves, counted in fixed steps.
            if (waveNum > 0)
            {
                //settle delay
                while (t <= DelayBetweenWaves)
                {
                    yield return null;
                    t += Time.fixedDeltaTime;
                }
            }

            if (_unitEntity == null) //unit was destroyed before this process finished
                break;

            if (Direct && (targets.Count <= 0 || targets[waveNum % targets.Count].Unit == null))
                break; //no target, or it is gone: stop firing (to avoid neverending loops)

            if (ActivateSkillSfx != null)
                tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            float angle = AngleOffset;
            for (int bulletNum = 0; bulletNum < NumberOfShots; ++bulletNum)
            {
                // Only the first beam aims. Vector2.Angle is unsigned (0–180), so the angle is
                // negated for targets on the right to turn clockwise from up. Later beams keep
                // adding angleIncrements, so with two shots the second beam points 180° away from
                // the target.
                if (Direct && bulletNum == 0)
                {
                    int idx = waveNum % targets.Count;
                    Vector2 targetDir = targets[idx].Unit.transform.position - _unitEntity.transform.position;
                    angle = Vector2.Angle(targetDir, Vector2.up);
                    if (targetDir.x > 0f)
                        angle = -angle;
                }

                GameObject go = ObjectPoolManager.InstantiateGO(BeamSpritePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0, 0, angle));
                BeamProjectileEntity beam = go.GetComponent<BeamProjectileEntity>();
                // HandleOnCleanUp removes these handlers, so a pooled beam that is reused does not
                // pile them up.
                beam.AfterFSDamageTarget += HandleAfterBeamDamageTarget;
                beam.OnCleanUp += HandleOnCleanUp;

                // Damage per hit is recomputed for every shot from the user's current modifier
                // value at the level-scaled percentage.
                beam.Damage = ModifierTypeHelper.CalculateDamageBasedOnModifier(DamageModifier, PercentageOfUnitAttack + (PercentGainPerLvl * (_skillLvl - 1)), _unitEntity);
                beam.NumberOfHits = NumberOfHitsPerShot;
                beam.DelayBetwHits = DelayBetweenHits;
                beam.ActivateOthersFS = false;
                beam.Init(_unitEntity, Radius, DamageType.SS, Length);
                
                angle += angleIncrements;

                if (DelayBetweenShots > 0)
                {
                    //settle delay
                    t = 0f;
                    while (t <= DelayBetweenShots)
                    {
                        yield return null;
                        t += Time.fixedDeltaTime;
                    }
                }
            }
        }

        //delay till the last set of beams finish
        while (Time.time < _activeTillTime)
        {
            yield return null;
        }

        Deactivate();
        CoreGameInputController.Instance.EnableUserInput = true;
    }

    /// <summary>
    /// Called for each damaging hit, and rolls once per hit against DebuffChance. On success,
    /// applies -DebuffPercent to DebuffModifier for DebuffDuration turns. A chance of 0.2 means
    /// about one hit in five. The Debuff flag is read only by GetDescription.
    /// </summary>
    private void HandleAfterBeamDamageTarget(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        if (_random.Range(0f, 1f) < DebuffChance)
        {
            ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, DebuffModifier, dmgObj.Originator, name, -DebuffPercent, DebuffDuration);
        }
    }

    /// <summary>
    /// Runs when a beam returns to the pool and detaches both handlers subscribed at spawn.
    /// </summary>
    private void HandleOnCleanUp(FriendshipSkillEntity fsEntity)
    {
        fsEntity.AfterFSDamageTarget -= HandleAfterBeamDamageTarget;
        fsEntity.OnCleanUp -= HandleOnCleanUp;
    }
}
