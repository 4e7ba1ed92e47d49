/*
 * Spins a projectile and retires it after Duration. Init runs the base setup, starts an endless
 * 360° spin of SpriteTop and fades it with a callback that recycles the object. The 0.5 s fade and
 * the Duration - 0.5 value sum to Duration, so set Duration before Init.
 */
using System;
using UnityEngine;


public class SpinningProjectileEntity : ProjectileEntity
{
    [NonSerialized]
    public float Duration;

    public override void Init(UnitEntity originator, Vector2 initialDirection, float speed, int damage, bool rotateToFacing,
        float splashRadius, bool persist, float radius, DamageType dmgType = DamageType.FS)
    {
        base.Init(originator, initialDirection, speed, damage, rotateToFacing, splashRadius, persist, radius, dmgType);

        Go.to(SpriteTop.transform, 0.4f, new TweenConfig().localRotation(new Vector3(0, 0, 360f), false).setIterations(-1));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(SpriteTop.gameObject, 0.5f, 1f, 0f, (c) =>
        {
            ObjectPoolManager.RecycleToPool(gameObject);
        }, Duration - 0.5f, true, EaseType.QuadIn);


    }

    
}
