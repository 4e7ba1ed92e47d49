/// <summary>
/// Releases a wave from the caster that lowers the chosen modifiers of each unit the wave reports,
/// shaking that unit and playing a hit sound. Activate locks input, spawns the wave and subscribes
/// HandleWaveHitsUnit. A null unit from the wave marks its end; the handler then unlocks input,
/// unsubscribes and deactivates.
/// </summary>
public class RoarSS : SpecialSkillBase

{

	[BitMask(typeof(ModifierTypeEnum))]

	public ModifierTypeEnum Modifiers;



	public float BasePercent;

	public float PercentGainPerLvl = 10f;

	public int Duration = 1;

	public WaveProjectileEntity WaveProjectilePrefab;

	/// <summary>
	/// Kept so the end-of-wave handler can reach the same wave to unsubscribe from it.
	/// </summary>
	UnityEngine.GameObject waveGO;



	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		return "Release a roar that reduces enemies' " + ModifierTypeHelper.ToString(Modifiers) + " by " + ((BasePercent + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " for " + Duration + (Duration > 1 ? " turns." : " turn.");

	}



	public override void Activate()

	{

		base.Activate();



		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, UnityEngine.Quaternion.identity);

		WaveProjectileEntity waveEntity = waveGO.GetComponent<WaveProjectileEntity>();

		waveEntity.WaveHitsUnit += HandleWaveHitsUnit;

		waveEntity.Init(_unitEntity, 28f, 1f, false, null, 0f, false);

	}



	void HandleWaveHitsUnit(UnitEntity unitAffected)

	{

		if (unitAffected == null)

		{

			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

			waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;

			Deactivate();

			return;

		}



		// The level-scaled percentage is passed negated, so the status lowers the modifiers
		// instead of raising them.
		ModifierTypeHelper.SetStatusOnTarget(unitAffected, Modifiers, _unitEntity, this.name, -(BasePercent + PercentGainPerLvl * (_skillLvl - 1)), Duration);

		ShakeTarget(unitAffected);

		tk2dUIAudioManager.Instance.Play(SolvaraMonoSingleton<UIToastController>.Instance.GetHitSfx);

	}



	void ShakeTarget(UnitEntity target)

	{

		// Shakes the sprite's position by up to 30 on x and y over 0.25 s.
		Go.to(target.SpriteParentTransform, 0.25f, new TweenConfig().shake(new UnityEngine.Vector3(30f, 30f, 0f), ShakeType.Position, 0, true));

	}

}
