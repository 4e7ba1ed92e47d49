/*
 * Sets up a stomp-style explosion for a unit: it stores the unit, sizes the hit sphere and tints
 * the glow and wave particles by the unit's element. It then schedules the activation coroutine on
 * the fixed-update controller.
 */
using UnityEngine;


public class StompEntity : ExplosionEntity
{
    public override void Init(UnitEntity originator, float radius)
    {
        _originator = originator;

        _sphereCollider.radius = radius;

        if (_glowPS != null)
        {
            _glowPS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];

            if (ParticleSys == null)
                ParticleSys = _glowPS;
        }

        if (_wavePS != null)
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit(VisualIntensity);
        }

        // The activation runs as a fixed-step enumerator, so it is not tied to this component's
        // own coroutine scheduler.
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateCoroutine());
    }

    
}
