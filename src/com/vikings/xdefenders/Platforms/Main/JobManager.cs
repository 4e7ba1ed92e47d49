using UnityEngine;

/// <summary>
/// Hidden object that runs the coroutines of Jobs; kept across scene loads.
/// </summary>
public class JobManager : MonoBehaviour {
	private static JobManager _instance;

	public static JobManager Instance {
		get {
			if (_instance == null) {
				GameObject go = new GameObject("JobManager");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<JobManager>();
			}
			return _instance;
		}
	}
}
