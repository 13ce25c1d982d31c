/*
 * Spawns enemies on a circle of spawnRadius around the planet and moves each one straight toward
 * it every frame. Both spawning and movement wait while bwxxGame reports the round inactive, and
 * each spawn shortens the wait before the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敌人从四周随机方向生成，直线飞向星球；生成间隔越来越短。游戏暂停时敌人停住。
/// </summary>
public class bwxxEnemySpawner : MonoBehaviour
{
    public GameObject enemyPrefab;
    public Transform planet;
    public float spawnRadius = 7f;
    public float enemySpeed = 1f;
    public float spawnInterval = 3f;
    public float minInterval = 1f;
    public float intervalStep = 0.1f;

    private readonly List<Transform> enemies = new List<Transform>();

    private void Start()
    {
        StartCoroutine(SpawnLoop());
    }

    private IEnumerator SpawnLoop()
    {
        while (true)
        {
            yield return new WaitUntil(() => bwxxGame.g != null && bwxxGame.g.gameActive);
            Spawn();
            // The interval drops by intervalStep per spawn and stops at minInterval: with 3, 0.1
            // and 1 the waits go 2.9, 2.8 and so on, reaching 1 after about twenty spawns.
            spawnInterval = Mathf.Max(minInterval, spawnInterval - intervalStep);
            yield return new WaitForSeconds(spawnInterval);
        }
    }

    private void Spawn()
    {
        float rad = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        Vector3 dir = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad));
        GameObject enemy = Instantiate(enemyPrefab, planet.position + dir * spawnRadius, Quaternion.identity);
        enemies.Add(enemy.transform);
    }

    private void Update()
    {
        // Enemies stopped by the shield or the planet are destroyed; Unity's null drops them here.
        enemies.RemoveAll(e => e == null);
        if (bwxxGame.g == null || !bwxxGame.g.gameActive)
        {
            return;
        }

        foreach (Transform enemy in enemies)
        {
            // MoveTowards never overshoots, so an enemy that reaches the planet stops at its
            // centre rather than passing through.
            enemy.position = Vector3.MoveTowards(enemy.position, planet.position, enemySpeed * Time.deltaTime);
        }
    }
}
