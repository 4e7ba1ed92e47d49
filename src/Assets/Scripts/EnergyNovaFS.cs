/*
 * Fires a pooled wave from the caster that deals a level-scaled fraction of its ATK to nearby
 * enemies, optionally over several hits. Init prepares a pool of five waves. Activate takes one
 * wave, lets any OnInitialiseFSProjectile subscriber adjust it, sets the hit count and delay, then
 * initialises it with no colour. IsActive depends on time alone: it is true for one second after
 * Activate, whatever state the wave is in.
 */
using UnityEngine;

public class EnergyNovaFS : FriendshipSkillBase
{
    public float PercentageOfUnitAttack;
    public float PercentGainPerLvl;
    public WaveProjectileEntity WaveProjectilePrefab;
	public int NumberOfHits;
	public float DelayBetweenHits = 0.05f;

    private GameObject waveGO;
    private float _activeTillTime;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Releases a wave of energy which deals " + (PercentageOfUnitAttack + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to surrounding enemies.";
    }

    public override bool IsActive
    {
        get { return Time.time < _activeTillTime; }
    }

    public override void Activate()
    {
        base.Activate();
        // Fixed one-second active window, measured in scaled Time.time.
        _activeTillTime = Time.time + 1f;

        if(ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }

        waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        var waveProj = waveGO.GetComponent<WaveProjectileEntity>();
        if (OnInitialiseFSProjectile != null)
        {
            OnInitialiseFSProjectile(waveProj);
        }
        waveProj.NumOfHits = NumberOfHits;
        waveProj.DelayBetwHits = DelayBetweenHits;
        // The damage fraction, for example 1.2 with a gain of 0.1 at level 3, gives 1.4.
        waveProj.Init(_unitEntity, 28f, 1f, false, null, PercentageOfUnitAttack + PercentGainPerLvl * (_skillLvl - 1));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        ObjectPoolManager.CreatePool(WaveProjectilePrefab.gameObject, 5);
    }
}
