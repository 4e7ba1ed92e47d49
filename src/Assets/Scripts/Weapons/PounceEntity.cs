/*
 * Sets up an explosion variant from a radius. It sizes the sphere collider and particles, and it
 * colours and emits the wave burst right away in Init. It then queues the inherited coroutine on
 * the fixed-update controller.
 */
using UnityEngine;

[SelectionBase]
public class PounceEntity : ExplosionEntity
{
    public override void Init(UnitEntity originator, float radius)
    {
        _originator = originator;
        _sphereCollider.radius = radius;
        
        // the particle systems do not scale by themselves, so we must do this manually
      
        float scale = Mathf.Clamp(radius - 280, 1f, 1000f) * 2;
        
        if ( ParticleSys != null )
        {
            // Same formula as the lob explosion: a radius of 300 gives 40, and anything up to 281
            // gives 2.
            ParticleSys.transform.localScale = new Vector3( scale, scale, 1 );
            ParticleSys.startSize = radius * 2;
        }
        
        if ( _glowPS != null )
        {
            _glowPS.startSize = radius / 1.6f;
            
            if (ParticleSys == null)
                ParticleSys = _glowPS;
        }

        if ( _wavePS != null )
        {
            _wavePS.startColor = SolvaraColor.ElementColor2[(int)_originator.AssignedUnitData.Elem];
            _wavePS.Emit( VisualIntensity );
        }

        CoreGameFixedUpdateController.Instance.AddFixedEnumerator( ActivateCoroutine() );
    }
}
