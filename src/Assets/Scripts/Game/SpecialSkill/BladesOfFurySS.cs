/*
 * Delivers a fixed number of slash attacks on random living enemies, one every 0.07 s of fixed
 * time. It then waits for every slash to finish, deactivates, and restores input after a 0.55 s
 * settle. Slashes come from a pool sized in Init. A per-unit seeded random generator picks
 * targets, offsets and angles, so results repeat for the same battle seed.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class BladesOfFurySS : SpecialSkillBase {

    public float PercentGainPerLvl = 10f;
    public float BasePercentage;
    public int NumberOfTimesToHit = 7;
    public SlashEntity SlashPrefab;
    public float Radius;

    private UnityRandom _random;

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        ObjectPoolManager.CreatePool(SlashPrefab.gameObject, NumberOfTimesToHit, false);
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Dishes out " + NumberOfTimesToHit + " savage attacks, each dealing " + (BasePercentage + (PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's ATK in damage, on random enemies.";
    }

    public override void Activate()
    {
        base.Activate();

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    IEnumerator ActivateCoroutine()
    {
        CoreGameInputController.Instance.EnableUserInput = false;
        
        List<SlashEntity> curSlashes = new List<SlashEntity>();

        int opposingTeam = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        // The team array is fetched once; null slots are filtered out again before each hit.
        UnitEntity[] targets = CoreGameManager.Instance.GetUnitsFromTeam(opposingTeam);
        UnitEntity target = null;
        List<UnitEntity> nonNullTargets = new List<UnitEntity>();

        float t = 0f;
        for (int i = 0; i < NumberOfTimesToHit; ++i)
        {
            //find a random target that is not dead
            nonNullTargets.Clear();
            for (int j = 0; j < targets.Length; ++j)
            {
                if (targets[j] != null)
                    nonNullTargets.Add(targets[j]);
            }
            // If nobody is alive, the previous target is kept. The loop stops only when no target
            // was ever found.
            if (nonNullTargets.Count > 0)
                target = nonNullTargets[_random.Range(0, nonNullTargets.Count)];

            if (target == null) //no units found
                yield break;

            // The offset is at most half the target radius, capped at 100. A radius of 60 allows
            // ±30 on each axis.
            float perturbMax = Mathf.Min(target.Radius / 2f, 100f);
            Vector3 perturb = new Vector3(_random.Range(-perturbMax, perturbMax), _random.Range(-perturbMax, perturbMax), 0f);
            GameObject go = ObjectPoolManager.InstantiateGO(SlashPrefab.gameObject, target.transform.position + perturb, Quaternion.identity);
            // Even hits get 0–90° and odd hits 90–180°, so consecutive slashes tend to cross.
            go.transform.localEulerAngles = new Vector3(0, 0, i % 2 == 0 ? _random.Range(0f, 90f) : _random.Range(90f, 180f));
            SlashEntity slash = go.GetComponent<SlashEntity>();
            slash.PercentOfUnitAtk = BasePercentage + (PercentGainPerLvl * (_skillLvl - 1));
            // Size scales with Radius: Radius 1 gives a half-length of 300 and width 35, and
            // Radius 3 gives 900 and 70.
            slash.HalfLength = 300f * Radius;
            slash.Width = 35f + (35f * (Radius - 1f) / 2f);
            slash.Init(_unitEntity);
            curSlashes.Add(slash);

            t = 0f;
            while (t <= 0.07f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        //wait until all all the slashes are finished. We check this by making sure that at least one maintains their active state
        bool hasActiveEntities = true;
        // Polls every frame. The flag clears only when the scan reaches the last slash without
        // finding an active one.
        while (hasActiveEntities)
        {
            //check if entities are active
            for (int i = 0; i < curSlashes.Count; ++i)
            {
                if (curSlashes[i].gameObject.activeSelf == true)
                {
                    hasActiveEntities = true;
                    break;
                }
                else if (i == curSlashes.Count - 1)
                    hasActiveEntities = false;
            }
            yield return null;
        }

        // The skill is deactivated before the settle delay, but input stays off until the delay
        // has passed.
        Deactivate();

        //settle delay
        t = 0f;
        while (t <= 0.55f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        CoreGameInputController.Instance.EnableUserInput = true;
    }
}
