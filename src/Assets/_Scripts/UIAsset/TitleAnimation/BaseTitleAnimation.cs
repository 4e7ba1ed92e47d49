/*
 * Base for title animations: Start hides the activation node, and subclasses implement Activate to
 * play a sequence and return its Coroutine.
 */
using System;
using UnityEngine;

public abstract class BaseTitleAnimation : SolvaraMonoBehaviour
{
    [SerializeField]
    protected GameObject _activationNodeGO;

    public abstract Coroutine Activate(Action onComplete = null);

    #region Internal Methods

    private void Start()
    {
        _activationNodeGO.SetActive(false);
    }

    #endregion
}
