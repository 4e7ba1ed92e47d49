using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools of prefab copies: InstantiateGO takes an inactive copy and activates it, RecycleToPool deactivates it again
/// (calling the entity's OnObjPoolRecycle) for later reuse. The pools belong to the scene (a hidden object).
/// </summary>
public class ObjectPoolManager : MonoBehaviour
{
    private static ObjectPoolManager _instance;

    private Dictionary<GameObject, ObjectPool> _poolsByPrefab = new Dictionary<GameObject, ObjectPool>(ReferenceEqualityComparer.Instance);
    private Dictionary<GameObject, ObjectPool> _poolsByInstance = new Dictionary<GameObject, ObjectPool>(ReferenceEqualityComparer.Instance);

    private static ObjectPoolManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Makes sure the prefab has a pool of at least poolCapacity copies.
    /// </summary>
    public static void CreatePool(GameObject prefab, int poolCapacity = 1, bool allowOverflow = true)
    {
        ObjectPool pool = GetPool(prefab);
        if (pool == null)
        {
            pool = new ObjectPool(prefab);
            Instance._poolsByPrefab[prefab] = pool;
        }
        pool.AllowOverflow = allowOverflow;

        while (pool.TotalCount < poolCapacity)
        {
            Instance._poolsByInstance[pool.AddInstance()] = pool;
        }
    }

    public static ObjectPool GetPool(GameObject prefab)
    {
        ObjectPool pool = null;
        if (_instance != null)
        {
            _instance._poolsByPrefab.TryGetValue(prefab, out pool);
        }
        return pool;
    }

    public static GameObject InstantiateGO(GameObject prefab)
    {
        return InstantiateGO(prefab, prefab.transform.position, prefab.transform.rotation);
    }

    public static GameObject InstantiateGO(GameObject prefab, Vector3 position)
    {
        return InstantiateGO(prefab, position, Quaternion.identity);
    }

    /// <summary>
    /// An active copy of the prefab from its pool (the pool is made if there is none).
    /// </summary>
    public static GameObject InstantiateGO(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        ObjectPool pool = GetPool(prefab);
        if (pool == null)
        {
            CreatePool(prefab, 0);
            pool = GetPool(prefab);
        }

        if (pool.Count == 0)
        {
            if (pool.AllowOverflow || pool.OldestInUse() == null)
            {
                Instance._poolsByInstance[pool.AddInstance()] = pool;
            }
            else
            {
                RecycleToPool(pool.OldestInUse());
            }
        }

        GameObject go = pool.Take();
        go.transform.position = position;
        go.transform.rotation = rotation;
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Deactivates the copy and puts it back in its pool; an object from no pool is destroyed.
    /// </summary>
    public static void RecycleToPool(GameObject go)
    {
        ObjectPool pool = null;
        if (_instance == null || !_instance._poolsByInstance.TryGetValue(go, out pool))
        {
            Destroy(go);
            return;
        }

        if (pool.Return(go))
        {
            GameEntity entity = go.GetComponent<GameEntity>();
            if (entity != null)
            {
                entity.OnObjPoolRecycle();
            }
            go.SetActive(false);
        }
    }

    public static void RecycleToPool(GameObject go, float delay)
    {
        Instance.StartCoroutine(RecycleCoroutine(go, delay));
    }

    private static IEnumerator RecycleCoroutine(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (go != null)
        {
            RecycleToPool(go);
        }
    }
}
