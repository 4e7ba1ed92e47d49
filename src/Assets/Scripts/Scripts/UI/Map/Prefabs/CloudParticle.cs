/*
 * Cloud instance that CloudParticleSystem pools, rescales, recolours and moves through its sprite.
 */
using UnityEngine;

public class CloudParticle : SolvaraMonoBehaviour {
    public tk2dSprite Sprite;
}
