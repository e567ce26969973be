/*
 * Keeps, per prefab, a list of clones parented under the pool's object: Awake fills each list with
 * size inactive clones, Spawn reuses the first inactive one or adds another, and Despawn only
 * deactivates. The state is static and reset by each Awake, so Spawn needs an ObjectPooling to
 * have woken first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooling : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public GameObject prefab;
        public int size;
    }

    public Pool[] pools;

    static ObjectPooling Instance;
    static Dictionary<GameObject, List<GameObject>> pooledObjects;

    // Instances are made while the scene loads, and more when all are in use
    void Awake()
    {
        Instance = this;
        pooledObjects = new Dictionary<GameObject, List<GameObject>>();
        foreach (Pool pool in pools)
        {
            pooledObjects[pool.prefab] = new List<GameObject>();
            for (int i = 0; i < pool.size; i++)
                CreateInstance(pool.prefab);
        }
    }

    static GameObject CreateInstance(GameObject prefab)
    {
        GameObject obj = Instantiate(prefab, Vector3.zero, Quaternion.identity, Instance.transform);
        obj.SetActive(false);
        pooledObjects[prefab].Add(obj);
        return obj;
    }

    public static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // A prefab with no pool entry throws KeyNotFoundException; when all its clones are active,
        // one more is made.
        GameObject obj = pooledObjects[prefab].Find(o => !o.activeSelf) ?? CreateInstance(prefab);
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);

        foreach (IPooledObject pooledObject in obj.GetComponents<IPooledObject>())
            pooledObject.OnObjectSpawn();
        return obj;
    }

    public static void Despawn(GameObject obj) => obj.SetActive(false);

    /// <summary>
    /// Works only when started as a coroutine; the wait uses scaled time, so it stalls while
    /// timeScale is 0.
    /// </summary>
    public static IEnumerator Despawn(GameObject obj, float delay)
    {
        yield return new WaitForSeconds(delay);
        Despawn(obj);
    }
}
