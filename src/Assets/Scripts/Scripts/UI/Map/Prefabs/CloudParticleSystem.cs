/*
 * Spawns clouds that drift and fade over a rectangle. ResetNStart derives the cloud count from the
 * area, stops all running cloud coroutines and deactivates every pooled cloud. It then reuses
 * inactive clouds or clones the template, and runs one endless animation coroutine per cloud.
 * Cloud sprite ids are looked up once and shared statically.
 */
using UnityEngine;
using System.Collections.Generic;

public class CloudParticleSystem : MonoBehaviour {

    [SerializeField]
    CloudParticle   _template;

    [System.NonSerialized]
    public float          BoundsX;

    [System.NonSerialized]
    public float          BoundsY;

    /// <summary>
    /// Four ids found by the names cloudParticle1 to cloudParticle4 in the template's sprite
    /// collection. Filled on the first ResetNStart and shared by all instances.
    /// </summary>
    static int[] _cloudSpriteIds;

    List<CloudParticle> _pool = new List<CloudParticle>(24);

    public void ResetNStart(int xBounds, int yBounds)
    {
        if (_cloudSpriteIds == null)
        {
            _cloudSpriteIds = new int[4];
            for (int i = 0; i < _cloudSpriteIds.Length; ++i)
            {
                _cloudSpriteIds[i] = _template.Sprite.GetSpriteIdByName("cloudParticle" + (i + 1));
            }
        }

        BoundsX = xBounds;
        BoundsY = yBounds;

        // One cloud per million square units, rounded: 2000 x 1500 gives 3 clouds, while 800 x 600
        // gives 0.48, which rounds to 0.
        int cloudCount = Mathf.RoundToInt(BoundsX * BoundsY / 1000000f);

        // Old coroutines must stop before clouds are reused, or two loops would move the same
        // cloud.
        StopAllCoroutines();
        for (int i = 0; i < _pool.Count; ++i)
        {
            _pool[i].gameObject.SetActive(false);
        }

        for (int i = 0; i < cloudCount; ++i)
        {            
            var cloudInst = InstantiateOrGetFromPool();
            StartCoroutine(AnimateSingularCloudCoroutine(cloudInst));
        }
    }

    /// <summary>
    /// Returns the first inactive pooled cloud. Otherwise it clones the template next to it and
    /// keeps the clone in the pool for good.
    /// </summary>
    CloudParticle InstantiateOrGetFromPool()
    {
        for (int i = 0; i < _pool.Count; ++i)
        {
            if(_pool[i].gameObject.activeSelf == false)
            {
                _pool[i].gameObject.SetActive(true);
                return _pool[i];
            }
        }

        var cloudInst = (Object.Instantiate(_template) as CloudParticle);
        cloudInst.transform.parent = _template.transform.parent;
        cloudInst.gameObject.SetActive(true);
        _pool.Add(cloudInst);

        return cloudInst;
    }

    void ReturnToPool(CloudParticle inst)
    {
        inst.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each pass picks a new scale from 3.5 to 7, a sprite, a start point inside the bounds, a
    /// duration of 7 to 15 s and a speed of up to 50 units/s per axis. With a 10 s duration, alpha
    /// rises over the first 2 s, stays until 8 s, then falls to 0 at 10 s.
    /// </summary>
    System.Collections.IEnumerator AnimateSingularCloudCoroutine(CloudParticle cloud)
    {
        while (true)
        {
            float scale = Random.Range(3.5f, 7f);
            cloud.Sprite.scale = new Vector3(scale, scale, 1f);
            cloud.Sprite.SetSprite(_cloudSpriteIds[Random.Range(0, _cloudSpriteIds.Length)]);

            var pos = cloud.transform.localPosition;
            pos.x = Random.Range(0f, BoundsX);
            pos.y = Random.Range(0f, BoundsY);

            var duration = Random.Range(7f, 15f);
            var fadeInMarker = duration * 0.2f;
            var fadeOutMarker = duration * 0.8f;
            var fadeOutMarkerDuration = duration - fadeOutMarker;

            var vel = new Vector3(Random.Range(-50f, 50f), Random.Range(-50f, 50f), 0f);

            // Alpha is only written inside the fade windows, so between them it keeps the value
            // reached at the end of the fade-in.
            var c = cloud.Sprite.color;

            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                pos += vel * Time.deltaTime;
                cloud.transform.localPosition = pos;

                if (t < fadeInMarker)
                {
                    c.a = t / fadeInMarker;
                }
                else if (t > fadeOutMarker)
                {
                    c.a = 1f - ((t - fadeOutMarker) / fadeOutMarkerDuration);
                }

                cloud.Sprite.color = c;

                yield return null;
            }
        }
    }
}
