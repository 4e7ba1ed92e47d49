/*
 * Spawns a series of slash entities on the line from the caster toward the nearest enemy, each
 * turned and shifted a little at random. Activate sets a busy window and starts
 * ActivateEnumerator. That enumerator waits before every slash, picks the target, places and
 * configures the slash, then waits until all slashes are inactive and clears _curSlashes. IsActive
 * stays true during the window or while that list is non-empty, and
 * CreepNextAttackInSameTurnTimeDelay reports the same length as the window.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StabFS : FriendshipSkillBase
{
    public float PercentageOfUnitAttack = 1f;
    public float PercentGainPerLvl = .1f;

    public int NumberOfShots = 7;
    public SlashEntity SlashPrefab;

    public float DelayBetweenShots = 0.1f;
    public int Range = 250;
    public int Width = 35;

    /// <summary>
    /// Init seeds this from the unit index and the setup seed, so the random turn and shift values
    /// repeat for the same pair.
    /// </summary>
    private UnityRandom _random;
    private bool _isActive;
    private float _activeTillTime;
    private List<SlashEntity> _curSlashes = new List<SlashEntity>();

    public override bool IsActive
    {
        get
        {
            if (Time.time < _activeTillTime)
            {
                return true;
            }

            if (_curSlashes.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    public override float CreepNextAttackInSameTurnTimeDelay
    {
        get
        {
            // 0.7 + 0.1 × 7 = 1.4 seconds with the defaults, matching the window Activate sets.
            return 0.7f + DelayBetweenShots * NumberOfShots;
        }
    }

    private static readonly float _rangeOffsetHalf = 30f;
    private TweenFlow _flow;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Stabs " + NumberOfShots + " times at the nearest enemy, damaging all enemies caught in the backlash for "
           + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK.";
    }

    public override void Activate()
    {
        base.Activate();
        _activeTillTime = Time.time + 0.7f + DelayBetweenShots * NumberOfShots;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        ObjectPoolManager.CreatePool(SlashPrefab.gameObject, NumberOfShots, false);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    private IEnumerator ActivateEnumerator()
    {
        // The target persists across iterations, so later slashes reuse the first choice unless it
        // is picked again below.
        UnitEntity enemyTarget = null;
        float enemyTargetDistSqr = float.PositiveInfinity;
        UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));

        for (int i = 0; i < NumberOfShots; i++)
        {
            // When DelayBetweenShots is above zero, the wait runs before every slash, the first
            // included.
            if (DelayBetweenShots > 0)
            {
                var duration = 0f;
                while (duration <= DelayBetweenShots)
                {
                    yield return null;
                    duration += Time.fixedDeltaTime;
                }
            }

            // The nearest enemy, with the smallest squared distance minus squared radius, is
            // picked on the first slash. A caster of type WanJiaQiu picks again before every
            // slash.
            if (i == 0 || _unitEntity as WanJiaQiu != null)
            {
                enemyTargetDistSqr = float.PositiveInfinity;
                enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
                for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
                {
                    if (enemyUnits[enemyIdx] != null)
                    {
                        var distSqr = (_unitEntity.transform.position - enemyUnits[enemyIdx].transform.position).sqrMagnitude
                            - enemyUnits[enemyIdx].Radius * enemyUnits[enemyIdx].Radius;
                        if (distSqr < enemyTargetDistSqr)
                        {
                            enemyTarget = enemyUnits[enemyIdx];
                            enemyTargetDistSqr = distSqr;
                        }
                    }
                }
            }


            // A kept target that has been destroyed compares equal to null under Unity's operator,
            // which also ends the volley.
            if (enemyTarget == null)
            {
                break;
            }

            var destination = enemyTarget.transform.position;
            Vector3 relativeDestination = destination - _unitEntity.transform.position;
            // Range / 2 is integer division. With Range 250, a caster radius of 40 and the 30
            // offset, the slash centre sits 125 + 40 - 30 = 135 units toward the target.
            float rangeWRadiusSlashSpawnPos = (Range/2) + _unitEntity.Radius - _rangeOffsetHalf;
            Vector3 spawnPos = relativeDestination.normalized * rangeWRadiusSlashSpawnPos + _unitEntity.transform.position;

            var targetDir = (Vector2)(spawnPos - _unitEntity.transform.position);
            // This is the unsigned angle from the leftward axis, made negative when the target
            // lies above the caster; it becomes the slash's Z rotation.
            var angle = Vector2.Angle(targetDir, -Vector2.right);
            if (targetDir.y > 0)
            {
                angle = angle * -1;
            }

            // Each slash is turned up to 20 degrees either way. It is also shifted on each axis by
            // up to half the target's radius, capped at 15, so a radius of 20 allows up to 10.
            angle += _random.Range(-20f, 20f);
            var perturb = Vector3.zero;
            if (enemyTarget != null)
            {
                var perturbMax = Mathf.Min(enemyTarget.Radius / 2, 15);
                perturb = new Vector3(_random.Range(-perturbMax, perturbMax), _random.Range(-perturbMax, perturbMax), 0);
            }

            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);

            var go = ObjectPoolManager.InstantiateGO(SlashPrefab.gameObject, spawnPos + perturb);
            go.transform.localEulerAngles = new Vector3(0, 0, angle);

            var slash = go.GetComponent<SlashEntity>();
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile((FriendshipSkillEntity)slash);
            }
            slash.PercentOfUnitAtk = PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1);
            // With the defaults: 125 + 60 = 185.
            slash.HalfLength = Range / 2 + (_rangeOffsetHalf * 2); // range padding
            slash.Width = Width;
            slash.ActivateOthersFS = false;
            slash.Init(_unitEntity);
            _curSlashes.Add(slash);
        }

        var hasActiveEntities = _curSlashes.Count > 0;
        // Each pass yields one tick. The loop ends only when a pass reaches the last slash without
        // finding an active one, and clearing the list then hands IsActive back to the time
        // window.
        while (hasActiveEntities)
        {
            for (int i = 0; i < _curSlashes.Count; i++)
            {
                if (_curSlashes[i].gameObject.activeSelf)
                {
                    hasActiveEntities = true;
                    break;
                }
                if (i == _curSlashes.Count - 1)
                {
                    hasActiveEntities = false;
                }
            }
            yield return null;
        }

        _curSlashes.Clear();
    }
}
