/*
 * Explosion variant whose radius Init sizes the collider and tints the particle systems before
 * starting the same hit coroutine. It leaves particle scale and start sizes as they are on the
 * prefab, and does not put the glow system in place of a missing ParticleSys.
 */
using UnityEngine;

public class ExplosionEntity_Splinter : ExplosionEntity
{
    public override void Init(UnitEntity originator, float radius)
    {
        _originator = originator;
        _sphereCollider.radius = radius;

        if (ParticleSys != null)
        {
            ParticleSys.startColor = SolvaraColor.ElementColor1[(int)_originator.AssignedUnitData.Elem];
        }

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit(VisualIntensity);
        }

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateCoroutine());
	}
}
