/*
 * Sends an expanding wave outward from the caster that deals a level-scaled fraction of its ATK,
 * and answers each enemy hit with a sprite shake and a hit effect. Init creates a pool for the
 * wave prefab. Activate takes a wave from that pool, subscribes HandleWaveHitsUnit, and
 * initialises the wave with the caster, its element colour and the damage fraction. IsActive stays
 * true until the wave reports a null unit, which the handler treats as the end of the wave and
 * uses to unsubscribe.
 */
using UnityEngine;

public class DeathNovaFS : FriendshipSkillBase
{
	public float BasePercent;
    public float PercentGainPerLvl;
	public WaveProjectileEntity DeathNovaEffect;

    private GameObject waveGO;
    private bool _isActive;
	
	public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Releases an expanding wave of energy which deals " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK in damage to all enemies.";
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Pool created once per Init with a single instance of the wave prefab.
        ObjectPoolManager.CreatePool(DeathNovaEffect.gameObject, 1);
    }

    public override void Activate()
    {
        _isActive = true;

        waveGO = ObjectPoolManager.InstantiateGO(DeathNovaEffect.gameObject, _unitEntity.transform.position, Quaternion.identity);
        WaveProjectileEntity waveProj = waveGO.GetComponent<WaveProjectileEntity>();
        waveProj.WaveHitsUnit += HandleWaveHitsUnit;
        // The last argument is the damage fraction: a BasePercent of 1.5 with a gain of 0.1 at
        // level 4 gives 1.8.
        waveProj.Init(_unitEntity, 28, 1.2f, false, SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem), BasePercent + PercentGainPerLvl * (_skillLvl - 1));
    }

    void HandleWaveHitsUnit(UnitEntity unitAffected)
    {
        // A null unit marks the end of the wave, so the handler unsubscribes here to avoid
        // receiving events from this pooled wave later.
        if (unitAffected == null)
        {
            waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
            _isActive = false;
            return;
        }

        // The wave reports units of both teams, so the caster's own team is ignored.
        if (unitAffected.TeamIndex == _unitEntity.TeamIndex)
        {
            return;
        }

        ShakeTarget(unitAffected);

		// The hit prefab is read through a WanJiaQiu cast, so this handler requires a caster of
		// that type.
		GameObject newEfx = ObjectPoolManager.InstantiateGO ((_unitEntity as WanJiaQiu).HitPrefab, new Vector3 (unitAffected.transform.position.x, unitAffected.transform.position.y, unitAffected.transform.position.z), Quaternion.identity);
		PooledAnimationEffect newEfxAnimationEffect = newEfx.GetComponent<PooledAnimationEffect>();
		newEfxAnimationEffect.Activate();
    }

    /// Shakes target when the wave hits it
    private void ShakeTarget(UnitEntity target)
    {
        // Shakes the sprite parent rather than the unit root for 0.25 s, using an amplitude of 30
        // on x and y.
        Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig().shake(new Vector3(30,30,0), ShakeType.Position, 0, true));
    }
}
