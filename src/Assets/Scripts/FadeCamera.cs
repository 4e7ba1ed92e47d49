/*
 * Fades the screen to black through a lazily created FadeCamera prefab and calls a completion
 * callback once the fade ends.
 */
using System;
using System.Collections;
using UnityEngine;

public class FadeCamera : SolvaraMonoBehaviour
{
    [SerializeField] private tk2dSprite _fadeSprite;

    private static FadeCamera _instance;

    /// <summary>
    /// Fades the screen to black over duration seconds, then calls onComplete
    /// </summary>
    public static void FadeOut(float duration, Action onComplete)
    {
        if (_instance == null)
        {
            // The first call loads the "FadeCamera" prefab from Resources and keeps its component
            // for every later fade.
            _instance = (Instantiate(Resources.Load("FadeCamera")) as GameObject).GetComponent<FadeCamera>();
        }
        _instance.StartCoroutine(_instance.FadeOutCoroutine(duration, onComplete));
    }

    private IEnumerator FadeOutCoroutine(float duration, Action onComplete)
    {
        Color color = _fadeSprite.color;
        // Alpha rises linearly with elapsed time: with duration 2, alpha is 0.25 at 0.5 seconds.
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            color.a = time / duration;
            _fadeSprite.color = color;
            yield return null;
        }
        // The loop stops before time reaches duration, so full black is set here; a duration of 0
        // or less skips the loop and goes black at once.
        color.a = 1f;
        _fadeSprite.color = color;

        if (onComplete != null)
        {
            onComplete();
        }
    }
}
