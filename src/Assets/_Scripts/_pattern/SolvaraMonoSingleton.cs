using UnityEngine;

/// <summary>
/// SolvaraMonoSingleton class for Monobehaviour
/// Instance finds the object in the scene, or creates a new GameObject holding it when there is none
/// Reference only returns the current instance (may be null)
/// </summary>
public abstract class SolvaraMonoSingleton<T> : SolvaraMonoBehaviour where T : SolvaraMonoSingleton<T> {

	protected static T _instance;

	public static T Instance {
		get {
			if (_instance == null)
			{
				_instance = GameObject.FindObjectOfType (typeof(T)) as T;
				if (_instance == null)
				{
					_instance = new GameObject (typeof(T).ToString ()).AddComponent<T> ();
					if (Debug.isDebugBuild)
						Debug.Log ("No instance of " + typeof(T) + ", a new one is created.");
				}
			}
			return _instance;
		}
	}

	public static T Reference {
		get {
			return _instance;
		}
	}

	/// <summary>
	/// Registers the first instance
	/// </summary>
	protected virtual void Awake()
	{
		if (_instance == null) {
			_instance = this as T;
		}
	}

	/// <summary>
	/// Called when the instance is destroyed. For unregistering listeners, events and delegates in the instance
	/// </summary>
	protected virtual void OnDestroy()
	{
		if (_instance == this) {
			_instance = null;
		}
	}
}
