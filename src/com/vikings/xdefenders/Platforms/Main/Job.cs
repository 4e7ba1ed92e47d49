using System;
using System.Collections;

/// <summary>
/// A coroutine that runs on the hidden JobManager and can be queried (Running, Completed) and killed.
/// jobComplete is raised once when the coroutine ends, with true when it was killed.
/// </summary>
public class Job {
	public event Action<bool> jobComplete;

	private IEnumerator _coroutine;
	private bool _running;
	private bool _completed;

	public bool Running {
		get { return _running; }
	}

	public bool Completed {
		get { return _completed; }
	}

	private Job(IEnumerator coroutine) {
		_coroutine = coroutine;
	}

	/// <summary>
	/// Creates the job and starts it.
	/// </summary>
	public static Job Make(IEnumerator coroutine) {
		Job job = new Job(coroutine);
		job._running = true;
		JobManager.Instance.StartCoroutine(job.DoWork());
		return job;
	}

	/// <summary>
	/// Stops the job; its coroutine is not stepped any more.
	/// </summary>
	public void Kill() {
		if (_running) {
			Finish(true);
		}
	}

	private IEnumerator DoWork() {
		while (_running) {
			if (!_coroutine.MoveNext()) {
				Finish(false);
				yield break;
			}
			yield return _coroutine.Current;
		}
	}

	private void Finish(bool killed) {
		_running = false;
		_completed = true;
		if (jobComplete != null) {
			jobComplete(killed);
		}
	}
}
