using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Whether the object itself is set active.
    /// </summary>
    public static bool GetActive(this GameObject go)
    {
        return go.activeSelf;
    }
}
