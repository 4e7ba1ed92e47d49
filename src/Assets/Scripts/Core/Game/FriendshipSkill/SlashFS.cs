/*
 * Makes a unit slash repeatedly at the nearest opposing unit. The enumerator picks the target by
 * squared distance minus squared radius and limits the strike point to Range plus the unit's
 * radius. A creep also tweens its sprite and shadow to that point and back. It spawns
 * NumberOfShots pooled slashes, each moved by a small random offset and turned to a random angle.
 * WanJiaQiu units pick the target again before every shot after the first. The slashes are tracked
 * until all are inactive; IsActive covers the timed window and that tracking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SlashFS : FriendshipSkillBase
{
    bool _isActive;

    float _activeTillTime;

    /// <summary>
    /// Damage fraction at level 1, plus PercentGainPerLvl for each level above 1.
    /// </summary>
    public float PercentageOfUnitAttack = 1;
    public float PercentGainPerLvl = 0.1f;
    public bool ActivateOthersFS;

    public int NumberOfShots = 7;
    public float DelayBetweenShots = 0.1f;
    /// <summary>
    /// Added to the unit's Radius to give the longest reach of a slash from the unit's centre.
    /// </summary>
    public int Range = 250;
    public int HalfLength = 250;
    public int Width = 35;

    public SlashEntity SlashPrefab;

    /// <summary>
    /// Seeded in Init from the unit index plus the match seed; it drives both the offsets and the
    /// rotations.
    /// </summary>
    UnityRandom _random;
    List<SlashEntity> _curSlashes = new List<SlashEntity> ();

    public override bool IsActive
    {
        get
        {
            return Time.time < _activeTillTime || _curSlashes.Count > 0;
        }
    }

    public override float CreepNextAttackInSameTurnTimeDelay
    {
        get
        {
            // Same length as the window set in Activate; the defaults give 0.7 + 0.1 * 7 = 1.4 s.
            return 0.7f + DelayBetweenShots * NumberOfShots;
        }
    }

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return string.Format (
            "Inflicts {0} slashing attacks targeted at the nearest enemy, damaging all enemies caught in " +
            "the backlash for {1} of this unit's ATK.",
            NumberOfShots, 
            (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Activate ()
    {
        base.Activate ();
        _activeTillTime = Time.time + 0.7f + DelayBetweenShots * NumberOfShots;

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator (ActivateEnumerator ());
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        // The pool is sized to one slash per shot.
        ObjectPoolManager.CreatePool (SlashPrefab.gameObject, NumberOfShots);
        _random = new UnityRandom (unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    /// <summary>
    /// Kept between activations; a flow that is still running is completed first, so the sprite
    /// reaches its end state before the new flow starts.
    /// </summary>
    TweenFlow _flow;
    IEnumerator ActivateEnumerator ()
    {
        UnitEntity enemyTarget = null;
        float enemyTargetDistSqr = float.PositiveInfinity;

        UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam (CoreGameManager.Instance
            .GetOpposingTeamIdx (_unitEntity.TeamIndex));
        for (int i = 0; i < enemyUnits.Length; i++)
        {
            if (_unitEntity != null && _unitEntity.transform != null && enemyUnits[i] != null && enemyUnits[i].transform != null)
            {
                // Score is squared centre distance minus squared radius, so large units rank
                // closer. A unit 100 away with radius 60 scores 6400 and beats one 90 away with
                // radius 0, which scores 8100.
                float distSqr = (_unitEntity.transform.position - enemyUnits [i].transform.position).sqrMagnitude - (enemyUnits [i].Radius * enemyUnits [i].Radius);
                if (distSqr < enemyTargetDistSqr)
                {
                    enemyTarget = enemyUnits [i];
                    enemyTargetDistSqr = distSqr;
                }
            }
        }

        if (enemyTarget == null || enemyTarget.transform == null)
        {
            yield break;
        }

        float rangeWRadius = Range + _unitEntity.Radius;
        Vector3 destination = enemyTarget.transform.position;
        Vector3 reachableDestination;
        // Compares reach squared against the score. Range 250 plus radius 50 gives 300, or 90000.
        // A target 400 away with radius 100 scores 150000, so the point is clamped to 300 along
        // the line.
        if (rangeWRadius * rangeWRadius >= enemyTargetDistSqr)
        {
            reachableDestination = destination;
        }
        else
        {
            reachableDestination = _unitEntity.transform.position + Vector3.ClampMagnitude(destination - _unitEntity.transform.position, rangeWRadius);
        }


        CreepUnit creep = _unitEntity as CreepUnit;
        if (creep != null)
        {
            if (_flow != null && _flow.state == TweenState.Running)
            {
                _flow.complete();
            }

            Transform unitSprite = _unitEntity.SpriteParentTransform;
            Transform unitShadow = _unitEntity.ShadowTransform;

            Vector3 initPos = unitSprite.transform.position;
            Vector3 initShadowPos = unitShadow.transform.position;

            _flow = new TweenFlow();
            // Moves the sprite to an absolute position in 0.15 s. The return starts at 0.3 +
            // DelayBetweenShots * NumberOfShots, which is 1.0 s with the defaults.
            _flow.insert(0, Go.to(unitSprite, 0.15f, new TweenConfig().position(reachableDestination + unitSprite.transform.localPosition, false).setEaseType(EaseType.QuadIn)));
            _flow.insert(0.3f + DelayBetweenShots * NumberOfShots, Go.to(unitSprite, 0.15f, new TweenConfig().position(initPos, false).setEaseType(EaseType.QuadIn)));
            _flow.insert(0, Go.to(unitShadow, 0.15f, new TweenConfig().position(reachableDestination + unitShadow.transform.localPosition, false).setEaseType(EaseType.QuadIn)));
            _flow.insert(0.3f + DelayBetweenShots * NumberOfShots, Go.to(unitShadow, 0.15f, new TweenConfig().position(initShadowPos, false).setEaseType(EaseType.QuadIn)));
            _flow.play();

            // Waits for the dash to arrive before the first slash.
            for (float t = 0; t <= 0.15f; t += Time.fixedDeltaTime)
            {
                yield return null;
            }
        }

        for (int i = 0; i < NumberOfShots; i++)
        {
            if (DelayBetweenShots > 0)
            {
                for (float t = 0; t <= DelayBetweenShots; t += Time.fixedDeltaTime)
                {
                    yield return null;
                }
            }

            // If WJQ, update target
            if(i > 0 && _unitEntity as WanJiaQiu != null)
            {
                enemyTargetDistSqr = float.PositiveInfinity;

                enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam (CoreGameManager.Instance .GetOpposingTeamIdx (_unitEntity.TeamIndex));
                for (int enemyIdx = 0; enemyIdx < enemyUnits.Length; enemyIdx++)
                {
                    if (enemyUnits [enemyIdx] != null)
                    {
                        float distSqr = (_unitEntity.transform.position - enemyUnits [enemyIdx].transform.position).sqrMagnitude - (enemyUnits [enemyIdx].Radius * enemyUnits [enemyIdx].Radius);
                        if (distSqr < enemyTargetDistSqr)
                        {
                            enemyTarget = enemyUnits [enemyIdx];
                            enemyTargetDistSqr = distSqr;
                        }
                    }
                }

                if (enemyTarget != null)
                {
                    rangeWRadius = Range + _unitEntity.Radius;
                    destination = enemyTarget.transform.position;
           
                    if (rangeWRadius * rangeWRadius >= enemyTargetDistSqr)
                    {
                        reachableDestination = destination;
                    }
                    else
                    {
                        reachableDestination = _unitEntity.transform.position + Vector3.ClampMagnitude(destination - _unitEntity.transform.position, rangeWRadius);
                    }
                }
            }

            // Worked out again before every shot from the current score and destination.
            if (rangeWRadius * rangeWRadius >= enemyTargetDistSqr)
            {
                reachableDestination = destination;
            }
            else
            {
                reachableDestination = _unitEntity.transform.position + Vector3.ClampMagnitude(destination - _unitEntity.transform.position, rangeWRadius);
            }

            Vector3 perturb = Vector3.zero;
            if (enemyTarget != null)
            {
                // The offset is at most half the target's radius, capped at 50; a radius of 60
                // gives up to ±30 on x and y.
                float perturbMax = Mathf.Min(enemyTarget.Radius/2f, 50f);
                perturb = new Vector3 (_random.Range (-perturbMax, perturbMax), _random.Range (-perturbMax, perturbMax), 0);
            }

            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
            GameObject go = ObjectPoolManager.InstantiateGO (SlashPrefab.gameObject, reachableDestination + perturb, Quaternion.identity);
            // Even shots turn 0–90° and odd shots 90–180°, so one slash after another crosses.
            go.transform.localEulerAngles = new Vector3 (0, 0, i%2 == 0 ? _random.Range(0f, 90f) : _random.Range(90f, 180f));
            SlashEntity slash = go.GetComponent<SlashEntity> ();
            if (OnInitialiseFSProjectile != null)
            {
                OnInitialiseFSProjectile (slash);
            }

            // The slash is given the ATK fraction rather than a computed damage value.
            slash.PercentOfUnitAtk = PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1);
            slash.HalfLength = HalfLength;
            slash.Width = Width;
            slash.ActivateOthersFS = ActivateOthersFS;
            slash.Init (_unitEntity);

            _curSlashes.Add (slash);
        }

        // Polls each step until the scan reaches the last slash without finding an active one,
        // then clears the list so IsActive can fall.
        bool hasActiveEntities = true;
        while (hasActiveEntities)
        {
            for (int i = 0; i < _curSlashes.Count; i++)
            {
                if (_curSlashes [i].gameObject.activeSelf)
                {
                    hasActiveEntities = true;
                    break;
                }
                else
                {
                    if (i == _curSlashes.Count - 1)
                    {
                        hasActiveEntities = false;
                    }
                }
            }
            yield return null;
        }
        _curSlashes.Clear ();
    }
}
