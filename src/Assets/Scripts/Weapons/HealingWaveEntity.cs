/*
 * Plays a healing visual on a unit. Init stores the target, optionally tints the sky-ray particles
 * with the given colour, then starts both particle systems.
 */
using System;
using UnityEngine;

public class HealingWaveEntity : SolvaraMonoBehaviour
{
    public ParticleSystem SkyRayParticleSys;
    public ParticleSystem SparklyParticleSys;
    [NonSerialized]
    protected UnitEntity _target;
    public static float AnimationDuration = 0.7f;

    public void Init(UnitEntity target, Color? auraColour = null)
    {
        _target = target;
        if (auraColour != null)
            SkyRayParticleSys.startColor = auraColour.Value;
        SkyRayParticleSys.Play();
        SparklyParticleSys.Play();
    }
}
