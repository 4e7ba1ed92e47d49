/*
 * Hits every enemy on the opposing team with an elemental bomb effect carrying a special-skill
 * damage object. For each non-null enemy Activate builds the damage at the level-scaled ratio,
 * spawns a pooled bomb on the target and hands it the damage object and radius. The skill
 * deactivates straight after spawning and does not wait for the bombs.
 */
using UnityEngine;

public class ElementalBombSS : SpecialSkillBase
{
    public ElementalBombEntity ElementalBombPrefab;
    public float BasePercentage;
    public float PercentGainPerLvl = 10;
    public float AnimationRadius = 200;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Deal " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " elemental attack damage to all enemies.";
    }

    public override void Activate()
    {
        base.Activate();

        var teamIndex = CoreGameManager.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex);
        var targets = CoreGameManager.Instance.GetUnitsFromTeam(teamIndex);

        // Runs on every activation, sizing the bomb pool at five instances before any bomb is
        // taken from it.
        ObjectPoolManager.CreatePool(ElementalBombPrefab.gameObject, 5);

        for (int i = 0; i < targets.Length; i++)
        {
            if (targets[i] != null)
            {
                // The ratio grows linearly with level; level 1 uses BasePercentage alone, and each
                // level above adds PercentGainPerLvl once.
                var dmgObj = _unitEntity.CreateDamageObj(targets[i], targets[i].transform.position, BasePercentage + PercentGainPerLvl * (_skillLvl - 1), DamageType.SS);
                var bombGO = ObjectPoolManager.InstantiateGO(ElementalBombPrefab.gameObject, targets[i].transform.position, Quaternion.identity);
                // Parenting the bomb to its target makes it follow that unit while it animates.
                bombGO.transform.parent = targets[i].transform;
                var bomb = bombGO.GetComponent<ElementalBombEntity>();
                bomb.Init(_unitEntity, AnimationRadius, dmgObj);
            }
        }

        Deactivate();
    }
}
