/*
 * Abstract base for transition tip views; each subclass implements Initialise.
 */
using UnityEngine;

public abstract class SceneTransitionTipsBase: SolvaraMonoBehaviour
{
    public abstract void Initialise();
}
