using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton pool keyed by prefab. GetObject reuses an inactive copy of the prefab or makes a new one;
/// ReturnObject deactivates a pooled copy and keeps it under the pool, and destroys an object it never handed out.
/// </summary>
public class YbObjectPool : MonoBehaviour
{
    public static YbObjectPool Instance { get; private set; }

    private readonly Dictionary<GameObject, Queue<GameObject>> pools = new Dictionary<GameObject, Queue<GameObject>>();
    private readonly Dictionary<GameObject, GameObject> prefabOf = new Dictionary<GameObject, GameObject>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public GameObject GetObject(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        GameObject obj = null;
        if (pools.TryGetValue(prefab, out var queue))
        {
            // Copies destroyed while out of the pool are skipped
            while (obj == null && queue.Count > 0) obj = queue.Dequeue();
        }
        if (obj == null)
        {
            obj = Instantiate(prefab);
            prefabOf[obj] = prefab;
        }
        obj.transform.SetParent(null);
        obj.transform.SetPositionAndRotation(position, rotation);
        obj.SetActive(true);
        return obj;
    }

    public void ReturnObject(GameObject obj)
    {
        if (obj == null) return;
        if (!prefabOf.TryGetValue(obj, out var prefab))
        {
            Destroy(obj);
            return;
        }
        obj.SetActive(false);
        obj.transform.SetParent(transform);
        if (!pools.TryGetValue(prefab, out var queue)) pools[prefab] = queue = new Queue<GameObject>();
        if (!queue.Contains(obj)) queue.Enqueue(obj);
    }
}
