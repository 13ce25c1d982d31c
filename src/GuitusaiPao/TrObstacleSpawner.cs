/*
 * Spawns obstacles two at a time on a timer while spawning is on, always in two different lanes,
 * and shortens the interval every ten pairs down to a floor. Obstacles come from TrGameManager's
 * pool; lane heights and spawn x come from TrScreenAdapter when it exists, else from fixed
 * fallbacks. The manager calls ResetDifficulty and StartSpawning at round start and StopSpawning
 * at game over or on return to the menu.
 */
using UnityEngine;

namespace GuitusaiPao
{
    public class TrObstacleSpawner : MonoBehaviour
    {

        [SerializeField] private float spawnInterval = 2f;
        [SerializeField] private float minSpawnInterval = 1f;
        [SerializeField] private float speedIncreaseRate = 0.1f;

        private float timer;
        private bool isSpawning;
        private float currentSpawnInterval;
        private int spawnCount;

        private void Awake()
        {
            currentSpawnInterval = spawnInterval;
        }

        public void StartSpawning()
        {
            isSpawning = true;
            timer = 0f;
            spawnCount = 0;
            currentSpawnInterval = spawnInterval;
        }

        public void StopSpawning()
        {
            isSpawning = false;
        }

        private void Update()
        {
            if (!isSpawning) return;

            timer += Time.deltaTime;

            if (timer >= currentSpawnInterval)
            {
                SpawnObstaclePair();
                // The timer restarts at zero instead of carrying the overshoot, so each gap is at
                // least the current interval.
                timer = 0f;
                spawnCount++;
                
                // Every tenth pair lowers the interval by speedIncreaseRate. Example with the
                // defaults: 2 becomes 1.9 after 10 pairs and reaches the floor of 1 after 100.
                if (spawnCount % 10 == 0)
                {
                    IncreaseDifficulty();
                }
            }
        }

        private void IncreaseDifficulty()
        {
            currentSpawnInterval = Mathf.Max(minSpawnInterval, currentSpawnInterval - speedIncreaseRate);
        }

        private void SpawnObstaclePair()
        {
            // Three lanes are assumed without an adapter. The redraw loop finishes only when there
            // are at least two lanes, and then lane2 always differs from lane1.
            int lanes = TrScreenAdapter.Instance?.AdaptedLanePositions.Length ?? 3;

            int lane1 = Random.Range(0, lanes);
            int lane2;
            do
            {
                lane2 = Random.Range(0, lanes);
            } while (lane2 == lane1);

            SpawnObstacleAtLane(lane1);
            SpawnObstacleAtLane(lane2);
        }

        private void SpawnObstacleAtLane(int laneIndex)
        {
            if (TrGameManager.Instance == null)
                return;

            // Despite the variable's name, this is an already active instance from the pool, not a
            // prefab asset.
            GameObject obstaclePrefab = TrGameManager.Instance.GetCurrentObstaclePrefab();
            if (obstaclePrefab != null)
            {
                float spawnX = TrScreenAdapter.Instance?.AdaptedSpawnX ?? 10f;

                float yPos;
                if (TrScreenAdapter.Instance != null)
                {
                    yPos = TrScreenAdapter.Instance.GetAdaptedLanePosition(laneIndex);
                }
                else
                {
                    // Fallback heights: lane 0 at -2, lane 1 at 1, any other index at 3.6.
                    yPos = laneIndex switch
                    {
                        0 => -2f,
                        1 => 1f,
                        _ => 3.6f
                    };
                }

                Vector3 spawnPos = new Vector3(spawnX, yPos, 0f);

                TrObstacle obstacle = obstaclePrefab.GetComponent<TrObstacle>();
                if (obstacle != null)
                {
                    obstacle.ActivateObstacle(spawnPos);
                }
                else
                {
                    obstaclePrefab.transform.position = spawnPos;
                    obstaclePrefab.SetActive(true);
                }
            }
        }

        public void ResetDifficulty()
        {
            currentSpawnInterval = spawnInterval;
            spawnCount = 0;
        }
    }
}
