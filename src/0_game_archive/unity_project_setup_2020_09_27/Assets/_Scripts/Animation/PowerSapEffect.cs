/*
 * Tints the particles with the caller-set Color at half alpha before playing, then recycles them
 * as its base class does.
 */
using UnityEngine;

public class PowerSapEffect : ParticleAnimationEffect 
{
	[System.NonSerialized] 
	public Color Color;
	
	public override void Activate()
	{
		Color.a = 0.5f;
		ParticleSys.startColor = Color;
		ParticleSys.Play();
		StartCoroutine(RecycleToPoolCoroutine());
	}
}
