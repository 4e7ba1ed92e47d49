/*
 * Extends the beam projectile with a blast sprite pair and a particle system placed at the far end
 * of the beam, and animates both together. Init sizes the beam and blast sprites from radius and
 * length, tints them with the originator's element colour and queues
 * HandleBeamSpriteAnimationCoroutine. That coroutine fades the sprites in over 0.3 seconds and
 * sphere-casts along the beam once to schedule delayed damage for each unit hit. It flickers alpha
 * while the hits play out, then shrinks and fades everything over 0.5 seconds and recycles the
 * object.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class EnergyBlastProjectileEntity : BeamProjectileEntity {
    public Transform BlastSpriteRootTransform;
    public tk2dSlicedSprite BlastBottom;
    public tk2dSlicedSprite BlastTop;
    public ParticleSystem BlastPS;
    float _length;
    List<Collider> _colliders = new List<Collider>(10);

    public override void Init(UnitEntity originator, float radius, DamageType dmgType, float length)
    {
        _originator = originator;
        _damageType = dmgType;
        // Beam height is length minus 200, so a length of 1000 gives 800. Bottom sprites are 30%
        // wider than top ones; e.g. radius 50 gives a top width of 100 and a bottom width of 130.
        var dims = BeamTop.dimensions;
        dims.x = radius * 2f;
        dims.y = length - 200f;
        BeamTop.dimensions = dims;
        dims.x *= 1.3f;
        BeamBottom.dimensions = dims;
        BeamBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);

        var dims2 = BlastTop.dimensions;
        dims2.x = radius * 2f;
        BlastTop.dimensions = dims2;
        dims2.x *= 1.3f;
        BlastBottom.dimensions = dims2;
        BlastPS.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        BlastBottom.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        // The blast root moves up to y = length so the blast sits at the beam's end.
        BlastSpriteRootTransform.localPosition = new Vector3(BlastSpriteRootTransform.localPosition.x, length, BlastSpriteRootTransform.localPosition.z);
        _radius = radius;
        _length = length;
        _colliders.Clear();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(HandleBeamSpriteAnimationCoroutine());
    }

    IEnumerator HandleBeamSpriteAnimationCoroutine()
    {
        #region BEAM_SPRITE_ANIMATION

        float fadeInTime = 0.3f;
        // Time given to the hit phase; e.g. 3 hits with a 0.05-second delay gives 0.15 seconds.
        // The shake runs for fade-in plus this plus fade-out.
        float additionalDuration = NumberOfHits * DelayBetwHits;
        float fadeOutTime = 0.5f;

        // Widths set by Init, used as the targets of the fade-in and the start of the fade-out.
        float initialBeamTopX = BeamTop.dimensions.x;
        float initialBeamBottomX = BeamBottom.dimensions.x;

        float whileLoopStartTime = Time.fixedTime;

        //LAUNCH THE MOTHER
        Go.to(BeamSpriteRootTransform, fadeInTime + additionalDuration + fadeOutTime, new TweenConfig().shake(new Vector3(5f, 5f), ShakeType.Position));
        ParticleSys.Play();

        // Fade-in lerps alpha from 0 to 0.9 and widths from 0 to full size by elapsed fixed time.
        // The blast sprites copy the beam sprites' width and colour on every tick.
        while (Time.fixedTime - whileLoopStartTime <= fadeInTime)
        {
            var colorTop = BeamTop.color;
            colorTop.a = Mathf.Lerp(0f, 0.9f, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamTop.color = colorTop;
            BlastTop.color = colorTop;
            var dimensionsTop = BeamTop.dimensions;
            dimensionsTop.x = Mathf.Lerp(0, initialBeamTopX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamTop.dimensions = dimensionsTop;

            var blastTopDim = BlastTop.dimensions;
            blastTopDim.x = dimensionsTop.x;
            BlastTop.dimensions = blastTopDim;

            var colorBtm = BeamBottom.color;
            colorBtm.a = colorTop.a;
            BeamBottom.color = colorBtm;
            BlastBottom.color = colorBtm;
            var dimensionsBtm = BeamBottom.dimensions;
            dimensionsBtm.x = Mathf.Lerp(0, initialBeamBottomX, (Time.fixedTime - whileLoopStartTime) / fadeInTime);
            BeamBottom.dimensions = dimensionsBtm;

            var blastBtmDim = BlastBottom.dimensions;
            blastBtmDim.x = dimensionsBtm.x;
            BlastBottom.dimensions = blastBtmDim;

            yield return null;
        }
        #endregion

        // A single sphere cast along transform.up, with the beam's radius and length, finds the
        // colliders the beam covers at this moment; units that arrive later are not hit.
        var hits = Physics.SphereCastAll(transform.position, _radius, transform.up, _length, (int)SphereCastLayer);
        for (int i = 0; i < hits.Length; i++)
        {
            // Colliders with no mapped unit are skipped.
            var unit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderCastUnit(hits[i].collider);
            if (unit == null)
            {
                continue;
            }
            var hitPos = hits[i].point;

            // Each unit hit gets its own DelayedDamageCoroutine, given DelayBetwHits and the hit
            // point.
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(DelayedDamageCoroutine(DelayBetwHits, unit, hitPos));
        }

        //Wave Animation
        whileLoopStartTime = Time.time;
        var initialA = BeamBottom.color.a;

        // During the hit phase, alpha flickers randomly between its faded-in level and 0.15 below
        // it, across all four sprites.
        while (Time.time - whileLoopStartTime < additionalDuration)
        {
            var colorBtm = BeamBottom.color;
            colorBtm.a = Random.Range(initialA - 0.15f, initialA);
            BeamBottom.color = colorBtm;
            BlastBottom.color = colorBtm;

            var colorTop = BeamTop.color;
            colorTop.a = colorBtm.a;
            BeamTop.color = colorTop;
            BlastTop.color = colorTop;

            yield return null;
        }
        ParticleSys.Stop();

        whileLoopStartTime = Time.fixedTime;

        //Fade
        float initialAlpha = BeamBottom.color.a;
        while (Time.time - whileLoopStartTime < fadeOutTime)
        {
            var colorBtm = BeamBottom.color;
            colorBtm.a = Mathf.Lerp(initialAlpha, 0f, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamBottom.color = colorBtm;
            BlastBottom.color = colorBtm;

            var colorTop = BeamTop.color;
            colorTop.a = colorBtm.a;
            BeamTop.color = colorTop;
            BlastTop.color = colorTop;

            var dimensionsBtm = BeamBottom.dimensions;
            dimensionsBtm.x = Mathf.Lerp(initialBeamBottomX, 0, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamBottom.dimensions = dimensionsBtm;

            var blastBtmDim = BlastBottom.dimensions;
            blastBtmDim.x = dimensionsBtm.x;
            BlastBottom.dimensions = blastBtmDim;

            var dimensionsTop = BeamTop.dimensions;
            dimensionsTop.x = Mathf.Lerp(initialBeamTopX, 0, (Time.fixedTime - whileLoopStartTime) / fadeOutTime);
            BeamTop.dimensions = dimensionsTop;

            var blastTopDim = BlastTop.dimensions;
            blastTopDim.x = dimensionsTop.x;
            BlastTop.dimensions = blastTopDim;

            yield return null;
        }

        // The object returns to the pool once the fade-out loop ends.
        ObjectPoolManager.RecycleToPool(gameObject);
    }
}
