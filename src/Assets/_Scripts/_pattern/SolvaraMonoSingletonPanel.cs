using UnityEngine;

/// <summary>
/// SolvaraMonoSingletonPanel class for Monobehaviour (panel)
/// Used more for convenient object creation
/// Others can choose to not use this and just use gameobject.FindObjectOfTypeAll<T>().First()
/// where [T] is the singleton object type required
/// </summary>
public abstract class SolvaraMonoSingletonPanel<T> : PanelBase where T : SolvaraMonoSingletonPanel<T> {

	protected static T _instance;

    public static T Instance {
        get {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType (typeof(T)) as T;
                if (_instance == null)
                {
                    var prefab = Resources.Load ("panels/" + typeof(T));
                    var gameObj = Object.Instantiate (prefab) as GameObject;
                    _instance = gameObj.GetComponent<T> ();
                    if (Debug.isDebugBuild)
                        Debug.Log ("No instance of " + typeof(T) + ", a new one is created.");
                    if (_instance == null && Application.isEditor)
                        Debug.LogError ("Problem during the creation of " + typeof(T));
                }
                if (_instance != null)
                    _instance.InstanceContructor ();
            }
            return _instance;
        }
    }

    public static T Reference{
        get{
            return _instance;
        }
    }

    /// <summary>
    /// For more caution, to have previous Awake functionality of initializing instance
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
		_instance = null;
	}

    protected virtual void InstanceContructor()
    {
       // set references or whatever here
    }
}
