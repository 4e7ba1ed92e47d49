/*
 * Drives computer-controlled turns: in PVP it may cast queued special skills, then wiggles the
 * aiming arrow while a parallel coroutine samples random shot directions, and finally settles on
 * and fires the best-scoring one. In PVE it aims straight at the nearest creep and fires at full
 * pull. The two PVP coroutines share state: the search keeps running while _searchBestMove is true
 * and writes the _highestScore fields, and the aiming coroutine reads them and clears the flag
 * before firing. Each sampled shot is scored by simulating its path with repeated sphere casts,
 * bounces and a shrinking distance budget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CoreGameAIController : SolvaraMonoSingleton<CoreGameAIController> {
    /// <summary>
    /// Layers hit by the sphere casts in ComputePVPMove; only colliders on these layers can change
    /// a simulated shot's score.
    /// </summary>
    [SerializeField]
    private LayerMask _coreGameEntityLayer;

    /// <summary>
    /// Best score found by the current search; reset to -1 at its start, so a sample must score at
    /// least 0 to be recorded.
    /// </summary>
    private int _highestScoreMove = -1;
    /// <summary>
    /// Both generators are built lazily from Setup.RandomSeed and then kept, so their sequences
    /// continue across turns. _directionRand drives aiming and sampling, and _ssRand drives skill
    /// choices and the shuffle.
    /// </summary>
    private UnityRandom _directionRand;
    private UnityRandom _ssRand;
    private Vector2 _highestScoreDirection = Vector2.zero;
    private float _highestScorePower;
    /// <summary>
    /// Units whose special skill is queued this turn; ComputeScoreForDeposit also reads it to zero
    /// heal deposits.
    /// </summary>
    private HashSet<WanJiaQiu> _ssToActivate = new HashSet<WanJiaQiu>();
    /// <summary>
    /// Keeps ProcessBestPVPMoveCoroutine sampling; AimingPVPCoroutine clears it just before firing.
    /// </summary>
    private bool _searchBestMove;
    /// <summary>
    /// Reused per simulation so each deposit is scored at most once along a path.
    /// </summary>
    private List<DepositEntity> _depositsHit = new List<DepositEntity>(3);
    /// <summary>
    /// Running PVE aim; null when idle or finished, which lets CancelPVEAiming do nothing.
    /// </summary>
    private Job _aimingJob;

    /// <summary>
    /// Entry point for a PVP turn; does nothing if the active unit is inactive.
    /// </summary>
    public void ProcessCurPlayerTurnPVP() {
        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.IsActive) {
            return;
        }
        if (_directionRand == null) {
            _directionRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
        }
        if (_ssRand == null) {
            _ssRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
        }
        _searchBestMove = true;

        StartCoroutine(AimingPVPCoroutine());
    }

    /// <summary>
    /// Runs the whole PVP turn: queue skills, cast them and wait, start the search, animate the
    /// arrow, then fire.
    /// </summary>
    private IEnumerator AimingPVPCoroutine() {
        yield return new WaitForSeconds(0.6f); // Let players see active player;

        // Worked example: 300 / 1000 gives 0.3; if the threshold drawn below is 0.4, the unit is
        // queued.
        float curHPPercent = (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
        _ssToActivate.Clear();
        for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++) {
            WanJiaQiu unit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i];
            if (unit == null) {
                continue;
            }
            // Only units whose skill is ready now are considered as the caster.
            if (unit.SpecialSkillTurnsBeforeUsable <= 0) {
                float highestChainChance = 0f;
                if (curHPPercent < _ssRand.Range(0.25f, 0.5f)) {
                    _ssToActivate.Add(unit);
                }

                for (int j = 0; j < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; j++) {
                    WanJiaQiu chainUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[j];
                    // Partners still count if their cooldown is at most a random value between 2
                    // and 6, so skills that are nearly ready can still shape the choice.
                    if (chainUnit == null || chainUnit == unit || chainUnit.SpecialSkillTurnsBeforeUsable > _ssRand.Range(2, 6)) {
                        continue;
                    }
                    float chance = ChainSkillChance(unit.SSSkillBase.SkillTypes, chainUnit.SSSkillBase.SkillTypes);
                    highestChainChance = Mathf.Max(chance, highestChainChance);
                    if (chance > 0f) {
                        // Sometimes cast the longer chain skill first.
                        if (_ssToActivate.Contains(chainUnit)) {
                            _ssToActivate.Add(unit);
                        }
                        else if (_ssToActivate.Contains(unit) && chainUnit.SpecialSkillTurnsBeforeUsable <= 0) {
                            _ssToActivate.Add(chainUnit);
                        }
                        else if (_ssRand.Range(0f, 1f) < chance && chainUnit.SpecialSkillTurnsBeforeUsable <= 0) {
                            _ssToActivate.Add(unit);
                            _ssToActivate.Add(chainUnit);
                        }
                    }
                }

                // A unit with no chain partner at all is always queued, so ready solo skills are
                // never held back.
                if(highestChainChance <= 0f) {
                    _ssToActivate.Add(unit);
                }
            }
        }
        if(_ssToActivate.Count > 0) {
            yield return StartCoroutine(ActivateSSCorutine(_ssToActivate));
        }

        // Not yielded: the search runs alongside the arrow animation below, and the longer it runs
        // the more samples it scores.
        StartCoroutine(ProcessBestPVPMoveCoroutine());
        WanJiaQiu userUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        float curPower = 0f;
        float curTargetPower = 0f;
        Vector2 curDir = Random.insideUnitCircle;
        Vector2 curTargetDirection = Random.insideUnitCircle;
        float angleChangeWaitTime = 0f;
        float powerRateOfChange = 0f;
        float dirRateOfChange = 0f;
        float lastChangeAngleTime = 0f;
        int curAngleChangeTimes = 0;
        // Number of random feint sweeps, drawn from _directionRand.Range(2, 4).
        int totalAngleChangeTimes = _directionRand.Range(2, 4);
        while (curAngleChangeTimes < totalAngleChangeTimes) {
            curAngleChangeTimes++;
            lastChangeAngleTime = Time.realtimeSinceStartup;
            curTargetDirection = Random.insideUnitCircle;
            // The first sweep always pulls at least the minimum length; later ones may go as low
            // as zero.
            if (curAngleChangeTimes <= 1) {
                curTargetPower = _directionRand.Range(CoreGameInputController.MIN_LENGTH_OF_PULL, CoreGameInputController.MAX_LENGTH_OF_PULL);
            }
            else {
                curTargetPower = _directionRand.Range(0f, CoreGameInputController.MAX_LENGTH_OF_PULL);
            }
            powerRateOfChange = _directionRand.Range(3f, 7f);
            dirRateOfChange = _directionRand.Range(1.5f, 4f);
            angleChangeWaitTime = _directionRand.Range(0.3f, 0.6f);
            // Eases power and direction toward the sweep's target each frame for 0.3 to 0.6
            // seconds of real time.
            while (Time.realtimeSinceStartup - lastChangeAngleTime < angleChangeWaitTime) {
                curPower = Mathf.Lerp(curPower, curTargetPower, Time.deltaTime * powerRateOfChange);
                curDir = Vector2.Lerp(curDir, curTargetDirection, Time.deltaTime * dirRateOfChange).normalized;
                SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(curDir * curPower);
                yield return null;
            }
        }

        // Change target direction rapidly to _highestScoreDirection;
        lastChangeAngleTime = Time.realtimeSinceStartup;
        // Snapshot of the best result so far; later samples from the still-running search do not
        // move this target.
        curTargetDirection = _highestScoreDirection.normalized;
        curTargetPower = _highestScorePower;
        powerRateOfChange = _directionRand.Range(5f, 8f);
        dirRateOfChange = _directionRand.Range(3f, 4f);
        // Continues until the direction angles differ by at most 0.0175 radians (about one degree)
        // and power differs by at most 0.1.
        while (Mathf.Abs((Mathf.Atan2(curTargetDirection.y, curTargetDirection.x)) - (Mathf.Atan2(curDir.y, curDir.x))) > 0.0175f ||
            Mathf.Abs(curTargetPower - curPower) > 0.1f) {
            curPower = Mathf.Lerp(curPower, curTargetPower, Time.deltaTime * powerRateOfChange);
            curDir = Vector2.Lerp(curDir, curTargetDirection, Time.deltaTime * dirRateOfChange).normalized;
            SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(curDir * curPower);
            yield return null;
        }

        // Stops the search coroutine at its next loop check.
        _searchBestMove = false;
        // Snaps to the exact target so the shot matches the scored sample rather than the eased
        // approximation.
        curPower = curTargetPower;
        curDir = curTargetDirection;
        SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(userUnit, curDir * curPower, false, true);
    }

    /// <summary>
    /// Casts the queued skills one by one. The shuffle breaks ties randomly, because List.Sort is
    /// not stable. The sort then puts buff skills first and Attack or Heal skills last.
    /// </summary>
    private IEnumerator ActivateSSCorutine(HashSet<WanJiaQiu> ssToActivateHashSet) {
        List<WanJiaQiu> ssToActivate = new List<WanJiaQiu>(ssToActivateHashSet);
        Shuffle(ssToActivate);
        ssToActivate.Sort((x, y) => {
            if (ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal) &&
                !ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal)) {
                return 1;
            }
            else if (ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal) &&
                !ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.Attack, SSSkillType.Heal)) {
                    return -1;
                }
            else if (ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff, SSSkillType.RecBuff, SSSkillType.SpdBuff) &&
                !ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff, SSSkillType.RecBuff, SSSkillType.SpdBuff)) {
                    return 1;
                }
            else if (ContainsType(x.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff, SSSkillType.RecBuff, SSSkillType.SpdBuff) &&
                !ContainsType(y.SSSkillBase.SkillTypes, SSSkillType.AttackBuff, SSSkillType.DefBuff, SSSkillType.RecBuff, SSSkillType.SpdBuff)) {
                    return -1;
                }
            else {
                return 0;
            }
        });

        // Each cast refreshes the enemy panel, waits 2.4 seconds, then waits until the skill is no
        // longer active before the next one starts.
        for (int i = 0; i < ssToActivate.Count; i++) {
            ssToActivate[i].ActivateSpecialSkill();
            SolvaraMonoSingleton<EnemyStatusPanel>.Instance.UpdateForNewTurn();
            yield return new WaitForSeconds(2.4f);
            while (ssToActivate[i].SSSkillBase.IsActive) {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Scores one random direction per frame until _searchBestMove is cleared, keeping the highest.
    /// </summary>
    private IEnumerator ProcessBestPVPMoveCoroutine() {
        WanJiaQiu userUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        _highestScoreMove = -1;
        _highestScoreDirection = Vector2.zero;
        while (_searchBestMove == true) {
            float testAngle = _directionRand.Range(0f, 360f);
            // Rotating up about the Z axis gives a unit vector in the XY plane at testAngle
            // degrees.
            Vector3 testDirection = Quaternion.AngleAxis(testAngle, Vector3.forward) * Vector3.up;
            int score = 0;
            float power = CoreGameInputController.MAX_LENGTH_OF_PULL;
            // Out parameters write straight to these locals, so a simulation that throws still
            // leaves the score it reached, and that score is still compared.
            try {
                ComputePVPMove(userUnit, testDirection, out score, out power);
            }
            catch(Exception e) {
                Debug.LogError(e.StackTrace);
            }
            if (score > _highestScoreMove) {
                _highestScoreMove = score;
                _highestScoreDirection = testDirection;
                _highestScorePower = power;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Simulates one shot. A travel budget of floor(TotSuDu × ATTACK_MOVE_SPD_TO_VEL_MULTIPLER) is
    /// spent only at bounces, and the simulation stops after 15 casts. Each cast sorts its hits by
    /// distance and processes them until one causes a re-cast. power is set to MAX_LENGTH_OF_PULL
    /// and not changed afterwards.
    /// </summary>
    private void ComputePVPMove(WanJiaQiu playerUnit, Vector2 direction, out int score, out float power, bool drawMove = false) {
        int speedOfPlayer = playerUnit.TotSuDu;
        Vector2 origin = playerUnit.transform.position;
        float playerRadius = playerUnit.ColliderSphere.radius;
        int playerTeamIndex = playerUnit.TeamIndex;
        bool isPlayerFlying = playerUnit.StatusControl.Parameters.FlyingStack > 0;

        score = 0;
        power = CoreGameInputController.MAX_LENGTH_OF_PULL;
        float travelDist = 0f;
        int castIter = 0;
        int maxSpeed = Mathf.FloorToInt(speedOfPlayer * WanJiaQiu.ATTACK_MOVE_SPD_TO_VEL_MULTIPLER);
        // One flag per unit on the shooter's team, indexed by UnitIdx, so each teammate scores
        // once.
        bool[] playerUnitHit = new bool[SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(playerUnit.TeamIndex).Length];
        _depositsHit.Clear();
        while (travelDist < maxSpeed && castIter < 15) {
            RaycastHit[] raycastHits = Physics.SphereCastAll(origin, playerRadius, direction, 10000f, _coreGameEntityLayer);
            castIter++;
            Array.Sort(raycastHits, (x, y) => {
                return x.distance.CompareTo(y.distance);
            });
            for (int i = 0; i < raycastHits.Length; i++) {
                if (travelDist > maxSpeed) {
                    break;
                }
                WanJiaQiu hitUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderPlayerUnit(raycastHits[i].collider);
                if (hitUnit == null) {
                    // Hit Other stuffs.
                    WallEntity wallEntity = SolvaraMonoSingleton<GameField>.Instance.GetColliderWallEntity(raycastHits[i].collider);
                    if (wallEntity != null) {
                        // Every wall in the path costs 10, even when it does not reflect the shot.
                        score -= 10;
                        bool hitWallBounce = false;
                        // Reflects only if the shot is moving against the wall's push axis; a wall
                        // the shot is already moving away from is passed over.
                        if (wallEntity.PushAxis.x != 0f && Mathf.Sign(direction.x) != Mathf.Sign(wallEntity.PushAxis.x)) {
                            direction.x *= -1f;
                            hitWallBounce = true;
                        }
                        else if (wallEntity.PushAxis.y != 0f && Math.Sign(direction.y) != Mathf.Sign(wallEntity.PushAxis.y)) {
                            direction.y *= -1f;
                            hitWallBounce = true;
                        }

                        if (hitWallBounce) {
                            if (Debug.isDebugBuild && drawMove) {
                                Debug.DrawLine(origin, raycastHits[i].point + (Vector3)wallEntity.PushAxis * playerRadius, Color.red, 1f);
                            }
                            // Restarts from the contact point, pushed out by one radius so the
                            // next cast does not hit the same wall at zero distance. The budget
                            // shrinks by 10%, for example 1000 → 900.
                            origin = raycastHits[i].point;
                            origin += wallEntity.PushAxis * playerRadius;
                            travelDist += raycastHits[i].distance;
                            maxSpeed = Mathf.RoundToInt(maxSpeed * 0.9f);
                            // Later hits in this cast lie beyond the wall, so a new cast from the
                            // bounce point replaces them.
                            break;
                        }
                    }
                    else {
                        DepositEntity deposit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderDepositEntity(raycastHits[i].collider);
                        if (deposit != null && !_depositsHit.Contains(deposit)) {
                            _depositsHit.Add(deposit);
                            score += ComputeScoreForDeposit(deposit, travelDist);
                        }
                    }
                }
                else {
                    if (hitUnit.TeamIndex == playerTeamIndex) {
                        if (playerUnitHit[hitUnit.UnitIdx] == false) {
                            // Touching a teammate is worth 100.
                            score += 100;
                            playerUnitHit[hitUnit.UnitIdx] = true;
                        }
                    }
                    else if(hitUnit.TeamIndex != playerTeamIndex) {
                        // Picks the reflection axis by which side of the opponent's bounds the
                        // contact point sticks out of further.
                        Vector2 hitUnitHalfSize = hitUnit.collider.bounds.extents;
                        Vector3 pointToUnit = raycastHits[i].point - hitUnit.transform.position;
                        bool hitWallBounce = false;
                        // A flying shooter counts every opponent as a bounce but keeps its
                        // direction and origin, passing through.
                        if (isPlayerFlying) {
                            hitWallBounce = true;
                        }
                        else if (Mathf.Abs(pointToUnit.x) - hitUnitHalfSize.x > Mathf.Abs(pointToUnit.y) - hitUnitHalfSize.y) {
                            if ((pointToUnit.x > 0 && direction.x < 0) || (pointToUnit.x < 0 && direction.x > 0)) {
                                direction.x *= -1f;
                                hitWallBounce = true;
                            }
                        }
                        else if ((pointToUnit.y > 0 && direction.y < 0) || (pointToUnit.y < 0 && direction.y > 0)) {
                            direction.y *= -1f;
                            hitWallBounce = true;
                        }

                        if (hitWallBounce) {
                            if (Debug.isDebugBuild && drawMove) {
                                Debug.DrawLine(origin, pointToUnit.normalized * playerUnit.Radius + (Vector3)raycastHits[i].point, Color.yellow, 1f);
                            }
                            // Each opponent bounce is worth 30. The budget shrinks to 70% when the
                            // shooter is grounded (1000 → 700) and to 80% when it is flying.
                            score += 30;
                            travelDist += raycastHits[i].distance;
                            if (!isPlayerFlying) {
                                origin = pointToUnit.normalized * playerUnit.Radius + (Vector3)raycastHits[i].point;
                                maxSpeed = Mathf.RoundToInt(maxSpeed * 0.7f);
                            }
                            else {
                                maxSpeed = Mathf.RoundToInt(maxSpeed * 0.8f);
                            }
                            if (!isPlayerFlying) {
                                break;
                            }
                        }
                    }
                }
                // Reaching the last hit without a re-cast ends the simulation, as a new cast from
                // the same origin and direction would return the same hits.
                if (i == raycastHits.Length - 1) {
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Entry point for a PVE turn; skips a missing or inactive unit and keeps the started job so it
    /// can be cancelled.
    /// </summary>
    public void ProcessCurPlayerTurnPVE() {
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null ||
            !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.IsActive) {
            return;
        }
        if (_directionRand == null) {
            _directionRand = new UnityRandom(CoreGameManager.Setup.RandomSeed);
        }
        _searchBestMove = true;

        _aimingJob = Job.Make(AimingPVECoroutine());
    }

    /// <summary>
    /// Stops an unfinished PVE aim and clears the arrow; a finished or absent job is left alone.
    /// </summary>
    public void CancelPVEAiming() {
        if (_aimingJob != null && !_aimingJob.Completed) {
            _aimingJob.Kill();
            SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();
            _aimingJob = null;
        }
    }

    /// <summary>
    /// Aims at the nearest creep, or in a random direction if there is none, ramps power from zero
    /// to full over 0.7 seconds of level time, then fires at full pull.
    /// </summary>
    private IEnumerator AimingPVECoroutine() {
        yield return new WaitForSeconds(0.6f); // Let players see active player;

        WanJiaQiu userUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
        CreepUnit closestCreep = null;
        float closestCreepDist = float.MaxValue;
        for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count; i++) {
            CreepUnit creep = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i];
            if (creep == null) {
                continue;
            }
            // Squared centre distance minus both squared radii, used only to compare creeps.
            float distSqr = (creep.transform.localPosition - userUnit.transform.localPosition).sqrMagnitude 
                            - creep.Radius * creep.Radius - userUnit.Radius* userUnit.Radius;
            if(distSqr < closestCreepDist || closestCreep == null) {
                closestCreep = creep;
                closestCreepDist = distSqr;
            }
        }
        Vector2 curTargetDirection = Random.insideUnitCircle;
        if(closestCreep != null) {
            curTargetDirection = (closestCreep.transform.localPosition - userUnit.transform.localPosition).normalized;
        }
        float curPower = 0f;
        float startAimTime = Time.timeSinceLevelLoad;
        while(Time.timeSinceLevelLoad - startAimTime < 0.7f) {
            curPower = Mathf.Lerp(0f, CoreGameInputController.MAX_LENGTH_OF_PULL, (Time.timeSinceLevelLoad - startAimTime) / 0.7f);
            SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(curTargetDirection * curPower);
            yield return null;
        }
        SolvaraMonoSingleton<CoreGameInputController>.Instance.AttackMovePlayerUnit(userUnit, curTargetDirection * CoreGameInputController.MAX_LENGTH_OF_PULL, false, true);
        _aimingJob = null;
    }

    /// <summary>
    /// Scores a deposit hit during simulation; dist is the distance accumulated at bounces before
    /// the cast that found it.
    /// </summary>
    private int ComputeScoreForDeposit(DepositEntity deposit, float dist) {
        HealDeposit healDeposit = deposit as HealDeposit;
        if (healDeposit) {
            int team2AttackSum = 0;
            for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++) {
                if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i] == null) {
                    continue;
                }
                team2AttackSum += SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i].TotGongJi;
            }
            // Worked example: a Team2 attack sum of 600 gives 1200, which exceeds a Team1CurHP of
            // 1000, so the heal is worth 0.
            if (team2AttackSum * 2 > SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP) {
                return 0;
            }
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP > SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP * 1.25f) {
                return 0;
            }
            // Any skill queued this turn makes a heal deposit worth 0.
            if(_ssToActivate.Count > 0) {
                WanJiaQiu[] ssToActivate = new WanJiaQiu[_ssToActivate.Count];
                _ssToActivate.CopyTo(ssToActivate);
                for (int i = 0; i < ssToActivate.Length; i++) {
                    if (ContainsType(ssToActivate[i].SSSkillBase.SkillTypes, 
                        SSSkillType.Attack, SSSkillType.AttackBuff, SSSkillType.AttackDebuff)) {
                        return 0;
                    }
                }
                return 0;
            }
            int team2HealSum = 0;
            for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits.Count; i++) {
                if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i] == null) {
                    continue;
                }
                team2HealSum += SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits[i].TotHuiFu;
            }
            // Worked example: a recovery sum of 200 against a max HP of 1000, with PercentHeal 50,
            // gives 0.2 × 0.5 = 0.1. Then t = 0.5 and the score is 60. Mathf.Lerp clamps t, so 0.2
            // or more scores 100.
            float actualHealPercent = ((float)team2HealSum / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP) * (healDeposit.PercentHeal / 100f);
            return Mathf.RoundToInt(Mathf.Lerp(20f, 100f, actualHealPercent / 0.2f));
        }
        AttackBonusDeposit attackDeposit = deposit as AttackBonusDeposit;
        if (attackDeposit) {
            // Attack bonuses count only when reached within 2000 units of bounce travel.
            if (dist < 2000f) {
                return 75;
            }
            return 0;
        }
        DefenseBonusDeposit defDeposit = deposit as DefenseBonusDeposit;
        if (defDeposit) {
            return 75;
        }
        SpeedBonusDeposit spdDeposit = deposit as SpeedBonusDeposit;
        if (spdDeposit) {
            // Worked example: dist 2000 gives t = 0.25, so the score is 6; at dist 0 it is -25,
            // and from 8000 onward it is 100.
            return Mathf.RoundToInt(Mathf.Lerp(-25f, 100f, dist / 8000f));
        }
        return 0;
    }

    /// <summary>
    /// Runs the simulation with drawMove on, so debug builds draw each bounce for one second.
    /// </summary>
    private void DrawMove(WanJiaQiu playerUnit, Vector2 direction) {
        int score;
        float power;
        ComputePVPMove(playerUnit, direction, out score, out power, true);
    }

    /// <summary>
    /// Sums a weight for each pairing of A's types with B's, divided by B's type count, so partners
    /// with many types chain less. Example: A = Attack and B = AttackBuff|SpdBuff gives 0.5 / 2 =
    /// 0.25. A match needs a flag in B, so the divisor is never zero when it is used.
    /// </summary>
    private float ChainSkillChance(SSSkillType skillATypes, SSSkillType skillBTypes) {
        float result = 0f;
        int skillBTypeNum = NumTypes(skillBTypes);
        if (ContainsType(skillATypes, SSSkillType.Attack)&&
            ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff, SSSkillType.SpdBuff, SSSkillType.DefBuff)) {
            result += 0.5f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.AttackBuff) &&
            ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff, SSSkillType.SpdBuff, SSSkillType.DefBuff)) {
            result += 0.5f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.SpdBuff) &&
            ContainsType(skillBTypes, SSSkillType.Attack, SSSkillType.AttackBuff, SSSkillType.SpdBuff, SSSkillType.DefBuff)) {
            result += 0.5f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.DefBuff) &&
            ContainsType(skillBTypes, SSSkillType.DefBuff, SSSkillType.AttackDebuff)) {
            result += 0.25f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.RecBuff) &&
            ContainsType(skillBTypes, SSSkillType.Heal)) {
            result += 1f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.Heal) &&
            ContainsType(skillBTypes, SSSkillType.RecBuff)) {
            result += 1f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.AttackDebuff) &&
            ContainsType(skillBTypes, SSSkillType.AttackDebuff, SSSkillType.SpdDebuff)) {
            result += 0.25f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.SpdDebuff) &&
            ContainsType(skillBTypes, SSSkillType.AttackDebuff, SSSkillType.SpdDebuff)) {
            result += 0.25f / skillBTypeNum;
        }
        if (ContainsType(skillATypes, SSSkillType.DefDebuff) &&
            ContainsType(skillBTypes, SSSkillType.AttackBuff, SSSkillType.SpdBuff, SSSkillType.DefBuff)) {
            result += 0.25f / skillBTypeNum;
        }
        return result;
    }

    /// <summary>
    /// Counts set bits in the flag value; for example, 6 (binary 110) gives 2.
    /// </summary>
    private int NumTypes(SSSkillType type) {
        int iter = (int)type;
        int result = 0;
        while (iter > 0) {
            result += iter % 2;
            iter /= 2;
        }
        return result;
    }

    /// <summary>
    /// True if any flag in orTypes overlaps types; an empty orTypes gives false.
    /// </summary>
    private bool ContainsType(SSSkillType types, params SSSkillType[] orTypes) {
        for (int i = 0; i < orTypes.Length; i++) {
            if ((types & orTypes[i]) > 0) {
                return true;
            }
        }
        return false;
    }

    private bool ContainLowHpCastType(SSSkillType types) {
        return ContainsType(types, SSSkillType.Heal, SSSkillType.DefBuff,
            SSSkillType.AttackDebuff, SSSkillType.SpdDebuff, SSSkillType.Attack);
    }

    /// <summary>
    /// Walks from the end down, swapping each slot with an index drawn from _ssRand.Range(0, count
    /// + 1).
    /// </summary>
    public void Shuffle<T>(IList<T> list) {
        var count = list.Count;
        while (count > 1) {
            --count;
            var swapIndex = _ssRand.Range(0, count + 1);
            var temp = list[swapIndex];
            list[swapIndex] = list[count];
            list[count] = temp;
        }
    }
}
