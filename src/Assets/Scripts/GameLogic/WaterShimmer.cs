/*
 * Makes a water sprite shimmer. After a random delay of up to half a second, it starts an endless
 * ping-pong tween of its local Y by 30 in a random direction, then flips the sprite every 0.05 to
 * 0.15 seconds until the component is destroyed.
 */
using UnityEngine;
using System.Collections;

public class WaterShimmer : MonoBehaviour {

    [SerializeField]
    private tk2dSprite _sprite;

    private void Start() {
        StartCoroutine(WaterShimmerCoroutine());
    }

    private IEnumerator WaterShimmerCoroutine() {
        yield return new WaitForSeconds(Random.Range(0.0f, 0.5f));
        Go.to(transform, 1f, new TweenConfig().localPosition(new Vector3(0f, MyRandom.Sign * 30f, 0f), true).setIterations(-1, LoopType.PingPong));
        while (this) {
            _sprite.FlipX = !_sprite.FlipX;
            _sprite.FlipY = MyRandom.Sign > 0;
            yield return new WaitForSeconds(Random.Range(0.05f, 0.15f));
        }
    }

}
