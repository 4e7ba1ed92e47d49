using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A wave that curves towards its target (straight when there is none or no torque) and passes through the
/// units in its path, dealing damage to each enemy once.
/// </summary>
public class BezierWaveProjectileEntity : HomingProjectileEntity
{
	private List<UnitEntity> _unitsHit = new List<UnitEntity>(10);

	public void Init(UnitEntity originator, UnitEntity target, Vector2 initialDirection, float speed, int damage, float torqueGain, float maxTorque, float scale)
	{
		_unitsHit.Clear();
		Init(originator, target, initialDirection, speed, damage, torqueGain, maxTorque, true, 0f, true);
		SetRadius(scale);
	}

	protected override void OnTriggerEnter(Collider other)
	{
		UnitEntity unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(other);
		if (unit != null)
		{
			if (_unitsHit.Contains(unit))
			{
				return;
			}
			_unitsHit.Add(unit);
		}
		base.OnTriggerEnter(other);
	}
}
