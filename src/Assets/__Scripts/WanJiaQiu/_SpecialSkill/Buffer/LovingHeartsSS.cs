/*
 * While active, gives the caster a level-scaled chance to drop a 'Heal' deposit where it bounces
 * off a wall, capped at MaxHeartsSpawnable per activation. Activate resets the counter, reseeds
 * the generator and subscribes to the unit's wall-collision event; Deactivate unsubscribes.
 */
using UnityEngine;

public class LovingHeartsSS : SpecialSkillBase
{
    public LovingHeartsEffect LovingHeartsPrefab;
    public float BasePercentBonus;
    public float PercentGainPerLvl = 10f;
    public int MaxHeartsSpawnable = 5;

    private int _count;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance of creating a 'Heal' item when rebounding off a wall.";
    }

    public override void Activate()
    {
        base.Activate();

        _count = 0;
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        _unitEntity.CollidedWithWall += HandleCollisionWithWall;
        GameObject effectGO = ObjectPoolManager.InstantiateGO(LovingHeartsPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        effectGO.transform.parent = _unitEntity.transform;
        LovingHeartsEffect effect = effectGO.GetComponent<LovingHeartsEffect>();
        effect.Play();
    }

    public override void Deactivate()
    {
        _unitEntity.CollidedWithWall -= HandleCollisionWithWall;
        base.Deactivate();
    }

    private void HandleCollisionWithWall(Vector2 collisionPos)
    {
        // The cap is checked first, so no roll is drawn once it is reached. Example: a base of 0.2
        // and a gain of 0.05 at level 3 give 0.3, so a roll of 0.25 spawns a heart.
        if (_count < MaxHeartsSpawnable && _random.Range(0f, 1f) < (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)))
        {
            _count++;
            SolvaraMonoSingleton<CoreGameManager>.Instance.CreateDeposit("Heal", collisionPos);
        }
    }
}
