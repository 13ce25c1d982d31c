/*
 * Once the game is active, drops a pickup every spawnInterval seconds at a random angle on the
 * rocket's orbit circle, and destroys it after lifeTime if it is still there.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 每隔一段时间在火箭的轨道上随机位置放一个道具，过一会儿没吃到就消失。
/// </summary>
public class bwxxPickupSpawner : MonoBehaviour
{
    public GameObject pickupPrefab;
    public Transform planet;
    public float spawnInterval = 8f;
    public float lifeTime = 6f;

    private void Start()
    {
        StartCoroutine(SpawnLoop());
    }

    private IEnumerator SpawnLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(spawnInterval);
            // The timer above keeps running while the game is inactive; this wait only holds the
            // drop until play resumes.
            yield return new WaitUntil(() => bwxxGame.g != null && bwxxGame.g.gameActive);
            float rad = Random.Range(0f, 360f) * Mathf.Deg2Rad;
            Vector3 pos = planet.position + new Vector3(Mathf.Cos(rad), Mathf.Sin(rad)) * bwxxRocket.r.orbitRadius;
            Destroy(Instantiate(pickupPrefab, pos, Quaternion.identity), lifeTime);
        }
    }
}
