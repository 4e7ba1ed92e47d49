using UnityEngine;

/// <summary>
/// Base class of the framework's MonoBehaviours (panels, scroll items, effects...)
/// </summary>
public class SolvaraMonoBehaviour : MonoBehaviour {
}
