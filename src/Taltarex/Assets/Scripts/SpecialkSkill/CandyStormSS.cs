/*
 * Fires NumberOfWaves waves of NumberOfShots twister projectiles, spread evenly in a circle around
 * the caster with the first shot of each wave aimed at a randomly chosen enemy. Init seeds the
 * random source and pre-creates a pool big enough for one activation. The coroutine blocks input,
 * waits DelayBetweenWaves between waves and stops spawning early if the caster is gone or no enemy
 * remains. It then polls every spawned twister until all are inactive, and only then deactivates,
 * clears the list and restores input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CandyStormSS : SpecialSkillBase 
{
    /// <summary>
    /// Base spawn radius; the caster's own size is added per shot.
    /// </summary>
    public float Radius = 40f;
    
    public int NumberOfWaves = 8;
    public float DelayBetweenWaves = .05f;
    public int NumberOfShots = 8;

    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;

    public TwisterProjectileEntity TwisterPrefab;

    /// <summary>
    /// Every twister spawned in one activation; polled to detect when the storm ends and cleared
    /// afterwards.
    /// </summary>
    private List<TwisterProjectileEntity> _activeEntities = new List<TwisterProjectileEntity>(10);

    private UnityRandom _rand;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Conjures " + NumberOfWaves + (NumberOfWaves > 1 ? " waves" : " wave") + " of " + NumberOfShots + " candy cane twisters that move in random directions and damage all enemies in its path, each dealing "
            + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _rand = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        // Pool size is the most twisters one activation can spawn, e.g. 8 * 8 = 64.
        ObjectPoolManager.CreatePool(TwisterPrefab.gameObject, NumberOfShots * NumberOfWaves, false);
    }

    public override void Activate()
    {
        base.Activate();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    private IEnumerator ActivateEnumerator()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        
        for (var i = 0; i < NumberOfWaves; ++i)
        {
            // No delay before the first wave.
            if (i > 0)
            {
                var timer = 0f;
                while (timer <= DelayBetweenWaves)
                {
                    yield return null;
                    timer += Time.fixedDeltaTime;
                }
            }

            // If the caster is destroyed between waves, spawning stops but the twisters already
            // out are still awaited.
            if (_unitEntity == null)
                break;

            UnitEntity target = null;

            var enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

            // Wrapping scan from a random start picks the first non-null enemy; with none left the
            // wave loop ends.
            var randomIdx = _rand.Range(0, enemyUnits.Length);

            for (var k = 0; k < enemyUnits.Length; ++k)
            {
                var idx = (k + randomIdx) % enemyUnits.Length;

                if (target == null && enemyUnits[idx] != null)
                {
                    target = enemyUnits[idx];
                    break;
                }
            }

            if (target == null)
                break;

            var angle = 0f;

            var targetDir = target.transform.position - _unitEntity.transform.position;
            // Vector2.Angle is unsigned (0 to 180) from up; it is negated for targets on the right
            // because a positive rotation about the forward axis turns up toward the left.
            angle = Vector2.Angle(targetDir, Vector2.up);
            
            if (targetDir.x > 0f)
                angle *= -1f;

            for (var j = 0; j < NumberOfShots; ++j)
            {
                var go = ObjectPoolManager.InstantiateGO(TwisterPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
                var twister = go.GetComponent<TwisterProjectileEntity>();
                twister.NumOfHits = 1;

                // Spawn radius is Radius plus the caster's size: a WanJiaQiu adds its Radius, a
                // CreepUnit adds the diagonal of Radius and HalfHeight, e.g. 3 and 4 give 5.
                var radius = Radius;
                var userUnit = _unitEntity as WanJiaQiu;
                if (userUnit)
                    radius += userUnit.Radius;
                else
                {
                    var creepUnit = _unitEntity as CreepUnit;
                    radius += Mathf.Sqrt(creepUnit.Radius * creepUnit.Radius + creepUnit.HalfHeight * creepUnit.HalfHeight);
                }

                // Shots are spaced 360 / NumberOfShots degrees apart starting from the aim angle,
                // e.g. 8 shots at 45 degree steps with shot 0 pointing at the target.
                var facing = Quaternion.AngleAxis(angle + (360f / NumberOfShots * j), Vector3.forward) * Vector3.up;

                // Damage share uses the level formula, e.g. 0.5 + 0.1 * (3 - 1) = 70% of ATK per
                // twister; the spawn radius is passed divided by 108.
                twister.Init(_unitEntity, 1000f, facing, radius / 108f, -1f, DamageType.SS, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1), "particleCandyCane", true);

                _activeEntities.Add(twister);
            }
        }

        // wait to make sure all strikes have reached max range before deactivating skill
        var anyStrikesActive = true;
        while (anyStrikesActive)
        {
            // A twister counts as finished once its GameObject is inactive; one active twister
            // keeps the loop going another step.
            anyStrikesActive = false;

            for (var i = 0; i < _activeEntities.Count; ++i)
            {
                if (_activeEntities[i].gameObject.activeSelf)
                {
                    anyStrikesActive = true;
                    break;
                }
            }

            yield return null;
        }

        Deactivate();

        // Cleared so the next activation does not poll twisters from this one that the pool may
        // hand out again.
        _activeEntities.Clear();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
