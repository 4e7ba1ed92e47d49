/*
 * Bobs the object's local y between -5 and 5 around 0, with a random phase so copies are not in
 * step.
 */
using UnityEngine;

public class FloatTransform : MonoBehaviour {

    System.Collections.IEnumerator Start()
    {
        var t = transform;
        var timeOffset = Random.Range(0f, 100f);
        var localPosition = t.localPosition;

        // Ends once the component is destroyed, since Unity's object test then turns false.
        while(this)
        {
            localPosition.y = Mathf.Sin(timeOffset + (Time.timeSinceLevelLoad * 4f)) * 5f;
            t.localPosition = localPosition;

            yield return null;
        }
    }
}
