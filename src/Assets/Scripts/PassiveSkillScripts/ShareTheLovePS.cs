/*
 * At each new turn, rolls a level-scaled chance from the unit's own seeded stream. On success, it
 * spawns a Heal deposit at a random spot along one of the four field edges.
 */
using UnityEngine;

public class ShareTheLovePS : PassiveSkillBase
{
    public float PercentChance;
    public float PercentGain;

    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Additional {0} chance for 'Heal' item to appear each turn.", (PercentChance + PercentGain * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.AfterUpdateNewTurn += () =>
        {
            if (_random.Range(0f, 1f) < PercentChance + PercentGain*(skillLvl - 1))
            {
                Vector2 spawnPos;
                // These coin flips use UnityEngine.Random, not the seeded stream. The first picks
                // the side edges or the top and bottom edges, and the second picks which one.
                // Positions sit 50 in from the edge, with x between 50 and 1030 and y between 50
                // and 1250.
                if (Random.Range(0, 2) == 0)
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        spawnPos = new Vector3(50, Random.Range(50, 1250));
                    }
                    else
                    {
                        spawnPos = new Vector3(1030, Random.Range(50, 1250));
                    }
                }
                else
                {
                    if (Random.Range(0, 2) == 0)
                    {
                        spawnPos = new Vector3(Random.Range(50, 1030), 50);
                    }
                    else
                    {
                        spawnPos = new Vector3(Random.Range(50, 1030), 1250);
                    }
                }
                SolvaraMonoSingleton<CoreGameManager>.Instance.CreateDeposit("Heal", spawnPos);
            }
        };
    }
}
