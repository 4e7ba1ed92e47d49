/*
 * Purging Song skill: fires a ring of light waves from the caster in a random order, then waits
 * until all have finished before handing input back. Init builds the projectile and song pools and
 * seeds a per-unit random source; Activate schedules ActivateCoroutine on the fixed-update
 * controller. The coroutine plays the song, spawns one wave per angle a couple of fixed steps
 * apart, stops the song, then polls _activeEntities until every wave is inactive before calling
 * Deactivate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurgingSongSS : SpecialSkillBase
{
	public BezierWaveProjectileEntity BezierWavePrefab;

	public ParticleSystem SongPS;

	public float Scale = 1;

	public int NumShots = 5;

	/// <summary>
	/// Extra waves per level above 1: NumShots 5, gain 1, level 3 gives 7.
	/// </summary>
	public int ShotsGainPerLvl = 1;

	private UnityRandom _random;

	private float _percentOfUnitAtk;

	/// <summary>
	/// Waves fired in the current activation; cleared after the last one is gone so the next
	/// activation starts empty.
	/// </summary>
	private List<BezierWaveProjectileEntity> _activeEntities = new List<BezierWaveProjectileEntity>(10);

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Fires " + (NumShots + ShotsGainPerLvl * (skillLvl - 1)) + " crescents of pure light that surge in random directions, damaging enemies based on 50% of this unit's REC.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, NumShots + ShotsGainPerLvl * (skillLvl - 1));
		ObjectPoolManager.CreatePool(SongPS.gameObject, 1);
		// Seeded from unit index plus the match seed, so the same setup and unit give the same
		// angles.
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	public override void Activate()
	{
		base.Activate();
		// Pool is requested again here with the count for the current _skillLvl.
		ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, NumShots + ShotsGainPerLvl * (_skillLvl - 1));
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
	}

	private IEnumerator ActivateCoroutine()
	{
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		// Placed 0.1 further along z than the caster.
		GameObject songGO = ObjectPoolManager.InstantiateGO(SongPS.gameObject, new Vector3(_unitEntity.transform.position.x, _unitEntity.transform.position.y, _unitEntity.transform.position.z + 0.1f), Quaternion.identity);
		ParticleSystem song = songGO.GetComponent<ParticleSystem>();
		song.Play();
		int totalShots = NumShots + ShotsGainPerLvl * (_skillLvl - 1);
		float[] angles = new float[totalShots];
		for (int k = 0; k < totalShots; k++)
		{
			// The circle is cut into equal sectors with one wave in each, e.g. 5 shots give 72°
			// sectors and shot 2 lands between 144° and 216°, so the waves never bunch up.
			angles[k] = _random.Range(k * 360f / totalShots, (k + 1) * 360f / totalShots);
		}
		// Angles come from the seeded _random, while the shuffle order comes from the shared
		// UnityRandom.Instance.
		URandom.ShuffleBagCollection<float> bag = UnityRandom.Instance.ShuffleBag(angles);
		for (int i = 0; i < totalShots; i++)
		{
			float angle = bag.Next();
			// Rotates the up vector counterclockwise about z: 0° points up, 90° points left.
			Vector2 facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
			GameObject waveGO = ObjectPoolManager.InstantiateGO(BezierWavePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, angle));
			BezierWaveProjectileEntity bezierWave = waveGO.GetComponent<BezierWaveProjectileEntity>();
			_activeEntities.Add(bezierWave);
			// Damage is computed at spawn from half of the caster's REC.
			bezierWave.Init(_unitEntity, null, facing, 1000f, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.REC, 0.5f, _unitEntity), 0f, 0f, Scale);
			float t = 0f;
			// With a 0.02 fixed step t reads 0.02 after one step, which still passes the test, so
			// each gap lasts two steps.
			while (t <= 0.02f)
			{
				yield return Utility.WaitForFixedUpdate;
				t += Time.fixedDeltaTime;
			}
		}
		song.Stop();
		ObjectPoolManager.RecycleToPool(song.gameObject);
		bool anyStrikesActive = true;
		while (anyStrikesActive)
		{
			anyStrikesActive = false;
			for (int j = 0; j < _activeEntities.Count; j++)
			{
				// One active wave is enough to keep waiting; the check runs again after the next
				// fixed update.
				if (_activeEntities[j].gameObject.activeSelf)
				{
					anyStrikesActive = true;
					break;
				}
			}
			yield return Utility.WaitForFixedUpdate;
		}
		Deactivate();
		_activeEntities.Clear();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}
}
