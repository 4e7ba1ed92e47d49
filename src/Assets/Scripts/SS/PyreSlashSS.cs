/*
 * Pyre Slash skill: throws flame arcs from the caster in shuffled directions and keeps input
 * disabled until all of them are gone. Init sizes the projectile pool for the level and seeds a
 * per-unit random source; Activate hands ActivateCoroutine to the fixed-update controller. The
 * coroutine spaces the arcs evenly around the circle with random jitter, fires them a short delay
 * apart, then waits for every arc to deactivate before calling Deactivate and restoring input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PyreSlashSS : SpecialSkillBase
{
	public BezierWaveProjectileEntity BezierWavePrefab;

	public float Scale = 1;

	public int BaseFlameArcs = 1;

	/// <summary>
	/// Extra arcs per level above 1: base 1, gain 1, level 4 gives 4 arcs.
	/// </summary>
	public int ArcsGainPerLvl = 1;

	private UnityRandom _random;

	/// <summary>
	/// Arcs fired in the current activation, polled for activeSelf and cleared once all are
	/// inactive.
	/// </summary>
	private List<BezierWaveProjectileEntity> _activeEntities = new List<BezierWaveProjectileEntity>(10);

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Fires " + (BaseFlameArcs + ArcsGainPerLvl * (skillLvl - 1)) + " crescents of flame that surge in random directions, damaging enemies for 50% of ATK.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		// Pool size reads _skillLvl rather than the skillLvl argument, so this line stays after
		// base.Init.
		ObjectPoolManager.CreatePool(BezierWavePrefab.gameObject, BaseFlameArcs + ArcsGainPerLvl * (_skillLvl - 1));
		// Seeded from unit index plus the match seed so arc angles repeat for the same setup.
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
	}

	public override void Activate()
	{
		base.Activate();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
	}

	private IEnumerator ActivateCoroutine()
	{
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		int totalFlameArcs = BaseFlameArcs + ArcsGainPerLvl * (_skillLvl - 1);
		float[] angles = new float[totalFlameArcs];
		for (int j = 0; j < totalFlameArcs; j++)
		{
			// One arc per equal sector: 4 arcs give 90° sectors, arc 1 lands between 90° and 180°.
			angles[j] = _random.Range(j * 360f / totalFlameArcs, (j + 1) * 360f / totalFlameArcs);
		}
		// Only the firing order is shuffled, using the shared UnityRandom.Instance; the angles
		// themselves come from _random.
		URandom.ShuffleBagCollection<float> bag = UnityRandom.Instance.ShuffleBag(angles);
		for (int i = 0; i < totalFlameArcs; i++)
		{
			float angle = bag.Next();
			Vector2 facing = Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up;
			GameObject waveGO = ObjectPoolManager.InstantiateGO(BezierWavePrefab.gameObject, _unitEntity.transform.position, Quaternion.Euler(0f, 0f, angle));
			BezierWaveProjectileEntity bezierWave = waveGO.GetComponent<BezierWaveProjectileEntity>();
			_activeEntities.Add(bezierWave);
			// Damage is fixed at spawn as half of the caster's ATK.
			bezierWave.Init(_unitEntity, null, facing, 1000f, ModifierTypeHelper.CalculateDamageBasedOnModifier(ModifierTypeEnum.ATK, 0.5f, _unitEntity), 0f, 0f, Scale);
			float t = 0f;
			// Each resumption adds one fixed step, so with 0.02 steps t goes 0.02 then 0.04 and
			// the gap is two resumptions.
			while (t <= 0.03f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}
		bool anyStrikesActive = true;
		while (anyStrikesActive)
		{
			anyStrikesActive = false;
			for (int k = 0; k < _activeEntities.Count; k++)
			{
				// Any arc still active keeps the loop going for another resumption.
				if (_activeEntities[k].gameObject.activeSelf)
				{
					anyStrikesActive = true;
					break;
				}
			}
			yield return null;
		}
		Deactivate();
		_activeEntities.Clear();
		// Input comes back only after Deactivate and clearing the list, when every arc is gone.
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
	}
}
