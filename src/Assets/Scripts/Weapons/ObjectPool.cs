using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Inactive copies of one prefab, waiting to be reused (see ObjectPoolManager).
/// </summary>
public class ObjectPool
{
    private GameObject _prefab;
    private Stack<GameObject> _available = new Stack<GameObject>();
    private List<GameObject> _inUse = new List<GameObject>();

    /// <summary>
    /// Whether more copies than the capacity are made when none is available (otherwise the oldest one in use is taken back).
    /// </summary>
    public bool AllowOverflow;

    /// <summary>
    /// Number of copies available for reuse.
    /// </summary>
    public int Count
    {
        get { return _available.Count; }
    }

    public int TotalCount
    {
        get { return _available.Count + _inUse.Count; }
    }

    public ObjectPool(GameObject prefab)
    {
        _prefab = prefab;
    }

    /// <summary>
    /// Makes a new inactive copy of the prefab and adds it to the available ones.
    /// </summary>
    public GameObject AddInstance()
    {
        GameObject go = (GameObject)Object.Instantiate(_prefab);
        go.SetActive(false);
        _available.Push(go);
        return go;
    }

    /// <summary>
    /// Takes an available copy (null when none is left and the pool may not overflow).
    /// </summary>
    public GameObject Take()
    {
        while (_available.Count > 0)
        {
            GameObject go = _available.Pop();
            if (go != null)
            {
                _inUse.Add(go);
                return go;
            }
        }
        return null;
    }

    /// <summary>
    /// The copy in use the longest (null when there is none).
    /// </summary>
    public GameObject OldestInUse()
    {
        _inUse.RemoveAll(go => go == null);
        return (_inUse.Count > 0) ? _inUse[0] : null;
    }

    /// <summary>
    /// Puts a copy in use back; false if it was not in use.
    /// </summary>
    public bool Return(GameObject go)
    {
        if (!_inUse.Remove(go))
        {
            return false;
        }
        _available.Push(go);
        return true;
    }
}
