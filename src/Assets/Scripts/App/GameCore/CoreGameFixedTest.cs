/*
 * Logs Unity's frame count beside CoreGameFixedUpdateController's own count about every three
 * seconds of fixed time, through a coroutine handed to that controller at Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CoreGameFixedTest : MonoBehaviour {
  
	private void Start () 
    {
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(PhysicsTest());
	}

    private IEnumerator PhysicsTest()
    {
        while(this)
        {
            Debug.Log(Time.frameCount + " " + SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount);

            float timer = 0;
            // Each pass adds one fixedDeltaTime because the controller advances this coroutine
            // once per FixedUpdate.
            while (timer <= 3)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
        }
    }
}
