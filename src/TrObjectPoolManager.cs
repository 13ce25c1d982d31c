/*
 * Recycles GameObjects keyed by name. ReturnToPool deactivates an object and queues it under its
 * name. GetFromPool dequeues one with the prefab's name, reparents, moves and activates it, and
 * instantiates a new copy when the queue is empty. New copies take the prefab's exact name, so
 * they go back to the same queue when returned.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 对象池管理器：按预制体名称回收与复用对象
/// </summary>
public class TrObjectPoolManager : MonoBehaviour
{
    public static TrObjectPoolManager Instance { get; private set; }

    private readonly Dictionary<string, Queue<GameObject>> pools = new Dictionary<string, Queue<GameObject>>();

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 从池中取出同名对象；池为空时实例化一个新的
    /// </summary>
    public GameObject GetFromPool(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent)
    {
        if (pools.TryGetValue(prefab.name, out Queue<GameObject> pool))
        {
            while (pool.Count > 0)
            {
                GameObject pooled = pool.Dequeue();
                // An object destroyed while pooled compares equal to null in Unity, so it is
                // discarded instead of handed out.
                if (pooled == null)
                {
                    continue;
                }
                // Passing false keeps the local transform values; the world position and rotation
                // are then set on the next line.
                pooled.transform.SetParent(parent, false);
                pooled.transform.SetPositionAndRotation(position, rotation);
                pooled.SetActive(true);
                return pooled;
            }
        }

        GameObject created = Instantiate(prefab, position, rotation, parent);
        // Instantiate adds a "(Clone)" suffix to the name; resetting it lets ReturnToPool find the
        // prefab's queue.
        created.name = prefab.name;
        return created;
    }

    /// <summary>
    /// 回收对象：隐藏并放回同名的池
    /// </summary>
    public void ReturnToPool(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }
        obj.SetActive(false);
        if (!pools.TryGetValue(obj.name, out Queue<GameObject> pool))
        {
            pool = new Queue<GameObject>();
            pools[obj.name] = pool;
        }
        pool.Enqueue(obj);
    }
}
