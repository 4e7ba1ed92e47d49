/*
 * Steps hand-registered coroutines once per physics tick and counts those ticks in FrameCount.
 * Jobs join through AddFixedEnumerator, may leave through RemoveFixedEnumerator, and are dropped
 * when null, finished or throwing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

///This should only be in Core and not Views
public class CoreGameFixedUpdateController : SolvaraMonoSingleton<CoreGameFixedUpdateController> 
{
    private int _frameCount = 0;
    
    private List<IEnumerator> _jobList = new List<IEnumerator>();

    public int FrameCount
    {
        get
        {
            return _frameCount;
        }
    }

    public void AddFixedEnumerator(IEnumerator coroutine)
    {
        _jobList.Add(coroutine);
    }

    public bool RemoveFixedEnumerator(IEnumerator coroutine)
    {
        return _jobList.Remove(coroutine);
    }

    private void FixedUpdate()
    {
        _frameCount++;

        for (int i = 0; i < _jobList.Count; i++)
        {
            try
            {
                IEnumerator coroutine = _jobList[i];
                // Only MoveNext is called, so a yielded value such as WaitForSeconds is ignored
                // and each yield lasts exactly one fixed step.
                if (coroutine == null || !coroutine.MoveNext())
                {
                    _jobList.RemoveAt(i);
                    // Stepping back keeps the job that shifted into slot i from being skipped.
                    i--;
                }
            }
            catch (System.Exception e)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError(e);
                }

                _jobList.RemoveAt(i);
                i--;
            }
        }
    }
}
