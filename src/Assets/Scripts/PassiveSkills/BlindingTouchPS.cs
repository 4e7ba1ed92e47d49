/*
 * When a WanJiaQiu owner's strike hits, rolls a seeded random number and, on success, stuns the
 * target for one turn or renews a stun that is about to end, then shows a "TOUCH" toast. An owner
 * of any other type logs an error and gets no handler.
 */
using UnityEngine;

public class BlindingTouchPS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("{0} chance to stun enemy for 1 turn upon striking.",
            (PercentageChance + ChanceGain*(skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Seeding with the unit index plus the setup's seed gives each unit its own sequence,
        // determined by those two values.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu wanJiaQiu = unitEntity as WanJiaQiu;
        if (wanJiaQiu == null)
        {
            Debug.LogError("BlindingTouchPS is User unit only skill");
            return;
        }

        wanJiaQiu.AfterStrikeHit += (dmgObj) =>
        {
            if (dmgObj.Target == null) return;

            float rnd = _random.Range(0.0f, 1.0f);
            // A stun happens when the roll is at most the chance: with a chance of 0.25, a roll of
            // 0.2 stuns and a roll of 0.3 returns.
            if (PercentageChance + ChanceGain * (skillLvl - 1) < rnd) return;

            StunStatus stun = dmgObj.Target.StatusControl.Find<StunStatus>(null, null);
            if (stun == null)
            {
                stun = new StunStatus();
                stun.Name = name;
                stun.Duration = 1;
                dmgObj.Target.StatusControl.Add(stun, unitEntity);

            }
            else if(stun.Remaining <= 1) // increase stun duration if it is about to get removed from target
            {
                stun.Duration = 1;
                stun.Remaining = stun.Duration;
                stun.Name = name;

            }

            // Shown whenever the roll succeeds, even when an existing longer stun was left
            // unchanged.
            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "TOUCH", SolvaraColor.Red, SolvaraColor.Red, 0.75f);

        };
    }
}
