/*
 * Spawns waves of monsters only while the game manager reports play and no tracked monster is
 * left. Once the alive list is empty, it counts down spawnInterval and then spawns 1 to 4
 * monsters, each with a different letter. Each monster is placed just past the top, left or right
 * edge, using either camera-derived or manual bounds. It gets a randomised speed and a sprite for
 * its letter, and is initialised with a callback that removes it from the alive list. Outside code
 * kills the matching monster nearest the castle through KillOneMonsterByLetter. ResetSpawner,
 * StopAllMonsters and OnDisable destroy the tracked monsters and reset the wave countdown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BaoweiChengbao
{
    /// <summary>
    /// 怪兽生成控制器
    /// - 按可配置的波次间隔生成怪兽
    /// - 每一波包含若干只怪兽，数量在 waveSizeRange 范围内随机，但总数最大为 4
    /// - 随机方向从屏幕上/左/右三个方向生成
    /// - 每只怪兽会被赋予随机波动的速度和随机的字母类型
    /// </summary>
    public class bwcbMonsterSpawner : MonoBehaviour
    {
        [Header("怪兽资源设置")]
        [Tooltip("怪兽预制体（统一的怪兽模板，Sprite 在下面的数组中指定）")]
        public GameObject monsterPrefab;

        /// <summary>
        /// GetRandomSpriteByLetter picks one entry of the matching array uniformly; a null or empty
        /// array leaves the prefab's own sprite in place.
        /// </summary>
        [Tooltip("带字母 A 的怪兽图片数组（任意 2 张或更多）")]
        public Sprite[] spritesA;
        [Tooltip("带字母 B 的怪兽图片数组")]
        public Sprite[] spritesB;
        [Tooltip("带字母 C 的怪兽图片数组")]
        public Sprite[] spritesC;
        [Tooltip("带字母 D 的怪兽图片数组")]
        public Sprite[] spritesD;

        [Header("城堡目标")]
        [Tooltip("城堡在世界坐标中的 Transform（可指向一个空对象），用于引导怪兽移动")]
        public Transform castleWorldTarget;

        [Header("波次与移动参数")]
        [Tooltip("当前波次之间的间隔（秒），会在 GameManager 中动态修改")]
        public float spawnInterval = 2f;

        /// <summary>
        /// SpawnWave clamps the minimum to 1..4 and the maximum to min..4, because each monster in
        /// a wave takes a distinct letter from the four available.
        /// </summary>
        [Tooltip("每一波生成的怪兽数量范围（最小值-最大值），最大不超过 4")]
        public Vector2Int waveSizeRange = new Vector2Int(1, 4);

        [Tooltip("怪兽基础速度（会在 GameManager 中动态修改）")]
        public float monsterBaseSpeed = 2f;

        /// <summary>
        /// With base speed 2 and 0.3, monsters get a speed between 1.4 and 2.6.
        /// </summary>
        [Tooltip("怪兽速度随机波动范围（相对于基础速度的百分比，例如 0.3 表示 ±30%）")]
        [Range(0f, 1f)]
        public float speedRandomPercent = 0.3f;

        [Header("生成区域设置")]
        [Tooltip("是否自动根据主摄像机的可视区域计算刷怪位置")]
        public bool useCameraBounds = true;

        [Tooltip("刷怪位置距离屏幕边缘的额外偏移")]
        public float spawnPadding = 0.5f;

        [Tooltip("当未启用相机自动计算时，屏幕上方生成的 Y 坐标（世界坐标）")]
        public float topSpawnY = 6f;
        [Tooltip("当未启用相机自动计算时，屏幕左侧生成的 X 坐标（世界坐标）")]
        public float leftSpawnX = -11f;
        [Tooltip("当未启用相机自动计算时，屏幕右侧生成的 X 坐标（世界坐标）")]
        public float rightSpawnX = 11f;
        [Tooltip("当未启用相机自动计算时，上方生成的 X 范围（世界坐标绝对值），例如 10 表示 -10 ~ 10 随机")]
        public float topSpawnXRange = 10f;
        [Tooltip("当未启用相机自动计算时，左右侧生成的 Y 范围（世界坐标绝对值），例如 5 表示 -5 ~ 5 随机")]
        public float sideSpawnYRange = 5f;

        /// <summary>
        /// Holds monsters that were spawned and not yet reported destroyed; while it has any entry,
        /// no new wave starts. Entries can be destroyed Unity objects, hence the null checks when
        /// iterating.
        /// </summary>
        private readonly List<bwcbMonster> _aliveMonsters = new List<bwcbMonster>();
        /// <summary>
        /// Seconds left before the next wave; it is only counted down while _waitingNextWave is
        /// true.
        /// </summary>
        private float _waveTimer;
        /// <summary>
        /// True once the countdown for the next wave has been started, so Update loads
        /// spawnInterval only once per gap.
        /// </summary>
        private bool _waitingNextWave;

        /// <summary>
        /// Filled lazily from Camera.main the first time camera bounds are needed, and looked up
        /// again while still null.
        /// </summary>
        private Camera _mainCamera;

        private void OnEnable()
        {
            _waveTimer = 0f;
            _waitingNextWave = false;
        }

        /// <summary>
        /// Destroys every tracked monster and restarts the wave cycle from scratch. The castle
        /// target is copied from the manager only when none was assigned here.
        /// </summary>
        public void ResetSpawner()
        {
            _waveTimer = 0f;
            _waitingNextWave = false;
            ClearAllMonsters();

            if (castleWorldTarget == null && bwcbGameManager.Instance != null)
            {
                castleWorldTarget = bwcbGameManager.Instance.castleWorldTarget;
            }
        }

        private void Update()
        {
            // Clearing the flag while not playing makes the countdown restart with a full interval
            // when play resumes.
            if (bwcbGameManager.Instance == null || !bwcbGameManager.Instance.IsPlaying)
            {
                _waitingNextWave = false;
                return;
            }

            // 还有活着的怪兽时，不再生成新一波
            if (_aliveMonsters.Count > 0)
            {
                return;
            }

            // 没有任何活着的怪兽时，开始倒计时下一波
            if (!_waitingNextWave)
            {
                _waitingNextWave = true;
                // The 0.1 floor keeps a zero or negative interval from spawning on the very frame
                // the last monster dies.
                _waveTimer = Mathf.Max(0.1f, spawnInterval);
            }

            _waveTimer -= Time.deltaTime;
            if (_waveTimer <= 0f)
            {
                // Next frame the list is non-empty and Update returns early. If every spawn in the
                // wave was skipped, the list stays empty and a fresh countdown begins.
                SpawnWave();
                _waitingNextWave = false;
            }
        }

        /// <summary>
        /// 生成一波怪兽
        /// </summary>
        private void SpawnWave()
        {
            Vector2Int range = waveSizeRange;
            // Example: a range of (0, 9) becomes (1, 4), and (3, 2) becomes (3, 3).
            range.x = Mathf.Clamp(range.x, 1, 4);
            range.y = Mathf.Clamp(range.y, range.x, 4);

            // The integer overload of Random.Range excludes its upper bound, so the +1 makes the
            // maximum reachable.
            int count = Random.Range(range.x, range.y + 1);

            // 随机本波字母的生成顺序
            List<MonsterLetter> letters = new List<MonsterLetter>() { MonsterLetter.A, MonsterLetter.B, MonsterLetter.C, MonsterLetter.D };
            // Fisher–Yates shuffle: every order of the four letters is equally likely. Taking the
            // first count entries means no letter repeats within a wave.
            for (int i = 0; i < letters.Count; i++)
            {
                int swapIndex = Random.Range(i, letters.Count);
                (letters[i], letters[swapIndex]) = (letters[swapIndex], letters[i]);
            }

            for (int i = 0; i < count; i++)
            {
                SpawnOneMonster(letters[i]);
            }
        }

        /// <summary>
        /// 生成单只怪兽
        /// </summary>
        private void SpawnOneMonster(MonsterLetter letter)
        {
            // Returns without spawning when a prerequisite is missing, so a wave can end up with
            // fewer monsters than count.
            if (monsterPrefab == null || bwcbGameManager.Instance == null || bwcbGameManager.Instance.castle == null)
            {
                return;
            }

            // Fills the field lazily so an unassigned inspector reference still gets the manager's
            // target.
            if (castleWorldTarget == null && bwcbGameManager.Instance.castleWorldTarget != null)
            {
                castleWorldTarget = bwcbGameManager.Instance.castleWorldTarget;
            }

            // 随机选择生成方向：0=上，1=左，2=右
            int side = Random.Range(0, 3);
            // The castle's z is used so monsters spawn on the same plane as the castle.
            Vector3 spawnPos = GetSpawnPosition(side, bwcbGameManager.Instance.castle.transform.position.z);

            GameObject go = Object.Instantiate(monsterPrefab, spawnPos, Quaternion.identity);
            bwcbMonster monster = go.GetComponent<bwcbMonster>();
            // Without the component the instance is logged, destroyed and never tracked, so it
            // does not block later waves.
            if (monster == null)
            {
                Debug.LogError("怪兽预制体上缺少 bwcbMonster 组件，请检查。");
                Destroy(go);
                return;
            }

            monster.letterType = letter;

            // 速度的随机波动
            float speedVariance = monsterBaseSpeed * speedRandomPercent;
            // Example: base 2, percent 0.3 gives a variance of 0.6 and a range of 1.4 to 2.6. The
            // 0.1 floor applies only to the lower bound.
            float minSpeed = Mathf.Max(0.1f, monsterBaseSpeed - speedVariance);
            float maxSpeed = monsterBaseSpeed + speedVariance;
            monster.moveSpeed = Random.Range(minSpeed, maxSpeed);

            // 根据当前字母类型为怪兽随机选取外观 Sprite
            SpriteRenderer monsterRenderer = go.GetComponent<SpriteRenderer>();
            if (monsterRenderer != null)
            {
                Sprite chosenSprite = GetRandomSpriteByLetter(letter);
                if (chosenSprite != null)
                {
                    monsterRenderer.sprite = chosenSprite;
                }
            }

            // This reads the manager's target directly rather than the castleWorldTarget field, so
            // the two arguments can differ when the field was set in the inspector. With no target
            // it falls back to the world origin.
            Vector3 castleWorldPos = bwcbGameManager.Instance.castleWorldTarget != null
                ? bwcbGameManager.Instance.castleWorldTarget.position
                : Vector3.zero;

            // OnMonsterDestroyed is handed over as the callback; apart from the clear methods, it
            // is the only thing that shrinks _aliveMonsters and so lets the next wave start.
            monster.Init(castleWorldTarget, castleWorldPos, bwcbGameManager.Instance.castle, OnMonsterDestroyed);
            _aliveMonsters.Add(monster);
        }

        /// <summary>
        /// 计算怪兽生成位置（世界坐标）
        /// side：0=上方，1=左侧，2=右侧
        /// </summary>
        private Vector3 GetSpawnPosition(int side, float targetZ)
        {
            // The camera path uses the castle's z, while the manual path always returns z = 0.
            if (useCameraBounds)
            {
                return GetPositionFromCameraBounds(side, targetZ);
            }

            return GetPositionFromManualBounds(side);
        }

        /// <summary>
        /// 基于摄像机视口自动计算三个方向的生成位置
        /// </summary>
        private Vector3 GetPositionFromCameraBounds(int side, float targetZ)
        {
            if (_mainCamera == null)
            {
                _mainCamera = Camera.main;
            }

            // A scene without a main camera still spawns monsters, using the manual fields.
            if (_mainCamera == null)
            {
                // 没有摄像机时退回到手动参数模式
                return GetPositionFromManualBounds(side);
            }

            // Half extents are applied around the world origin, not around the camera's position.
            // Example: size 5 and aspect 16/9 give camX ≈ 8.89, so a top spawn sits at y = 5.5
            // with padding 0.5.
            if (_mainCamera.orthographic)
            {
                // 只考虑正交摄像机的简单情况（目前游戏就是这样）
                float camY = _mainCamera.orthographicSize;
                float camX = camY * _mainCamera.aspect;

                switch (side)
                {
                    case 0:
                        return new Vector3(Random.Range(-camX, camX), camY + spawnPadding, targetZ);
                    case 1:
                        return new Vector3(-camX - spawnPadding, Random.Range(-camY, camY), targetZ);
                    case 2:
                        return new Vector3(camX + spawnPadding, Random.Range(-camY, camY), targetZ);
                }
            }
            else
            {
                // 透视摄像机也做一个简单的转换，以免完全失效
                float distance = Mathf.Abs(targetZ - _mainCamera.transform.position.z);

                switch (side)
                {
                    case 0:
                        // Viewport (random, 1) is a point on the top edge; padding is added
                        // afterwards in world units, and z is forced back to the target plane.
                        Vector3 topWorld = _mainCamera.ViewportToWorldPoint(new Vector3(Random.value, 1f, distance));
                        topWorld.y += spawnPadding;
                        topWorld.z = targetZ;
                        return topWorld;
                    case 1:
                        Vector3 leftWorld = _mainCamera.ViewportToWorldPoint(new Vector3(0f, Random.value, distance));
                        leftWorld.x -= spawnPadding;
                        leftWorld.z = targetZ;
                        return leftWorld;
                    case 2:
                        Vector3 rightWorld = _mainCamera.ViewportToWorldPoint(new Vector3(1f, Random.value, distance));
                        rightWorld.x += spawnPadding;
                        rightWorld.z = targetZ;
                        return rightWorld;
                }
            }

            // Reached only when side is outside 0..2.
            return GetPositionFromManualBounds(side);
        }

        /// <summary>
        /// 使用手动设置的参数计算生成位置
        /// </summary>
        private Vector3 GetPositionFromManualBounds(int side)
        {
            switch (side)
            {
                case 0:
                    // Same layout as the camera path, but from inspector values: top spawns at a
                    // random x in ±topSpawnXRange, sides at a random y in ±sideSpawnYRange.
                    return new Vector3(Random.Range(-topSpawnXRange, topSpawnXRange), topSpawnY, 0f);
                case 1:
                    return new Vector3(leftSpawnX, Random.Range(-sideSpawnYRange, sideSpawnYRange), 0f);
                case 2:
                    return new Vector3(rightSpawnX, Random.Range(-sideSpawnYRange, sideSpawnYRange), 0f);
                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// 根据字母类型随机选择一张怪兽图片
        /// </summary>
        private Sprite GetRandomSpriteByLetter(MonsterLetter letter)
        {
            Sprite[] source = null;

            switch (letter)
            {
                case MonsterLetter.A: source = spritesA; break;
                case MonsterLetter.B: source = spritesB; break;
                case MonsterLetter.C: source = spritesC; break;
                case MonsterLetter.D: source = spritesD; break;
            }

            // A null return tells SpawnOneMonster to keep the prefab's sprite.
            if (source == null || source.Length == 0)
            {
                return null;
            }

            int index = Random.Range(0, source.Length);
            return source[index];
        }

        /// <summary>
        /// 当某只怪兽销毁时，从列表中移除
        /// </summary>
        private void OnMonsterDestroyed(bwcbMonster monster)
        {
            // Removing a monster that was already cleared from the list does nothing.
            _aliveMonsters.Remove(monster);
        }

        /// <summary>
        /// 击杀一只与指定字母匹配的怪兽
        /// - 按「离城堡最近」的策略优先击杀
        /// </summary>
        /// <param name="letter">玩家当前选择的字母</param>
        /// <returns>是否成功击杀了一只怪兽</returns>
        public bool KillOneMonsterByLetter(MonsterLetter letter)
        {
            if (_aliveMonsters.Count == 0)
            {
                return false;
            }

            bwcbMonster best = null;
            float bestDistance = float.MaxValue;
            // Without a castle, the first matching monster in list order is chosen instead of the
            // nearest.
            Transform castleTransform = bwcbGameManager.Instance != null && bwcbGameManager.Instance.castle != null
                ? bwcbGameManager.Instance.castle.transform
                : null;

            foreach (bwcbMonster monster in _aliveMonsters)
            {
                // Destroyed monsters still in the list compare equal to null through Unity's
                // overload and are skipped.
                if (monster == null)
                {
                    continue;
                }

                if (monster.letterType != letter)
                {
                    continue;
                }

                if (castleTransform == null)
                {
                    best = monster;
                    break;
                }

                // Uses full 3D distance. Because the test is strictly less-than, a tie keeps the
                // monster found first.
                float dist = Vector3.Distance(monster.transform.position, castleTransform.position);
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    best = monster;
                }
            }

            if (best != null)
            {
                // The monster is not removed here; the list is only updated through the destroy
                // callback.
                best.KillByPlayer();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 停止所有怪兽（游戏失败时调用）
        /// </summary>
        public void StopAllMonsters()
        {
            // Destroys rather than pauses the monsters, with the same effect as ClearAllMonsters.
            // Unity defers the destroy to frame end, so iterating the list is not disturbed, and
            // the list is emptied right away.
            foreach (bwcbMonster monster in _aliveMonsters)
            {
                if (monster != null)
                {
                    Destroy(monster.gameObject);
                }
            }
            _aliveMonsters.Clear();
            _waitingNextWave = false;
            _waveTimer = 0f;
        }

        /// <summary>
        /// 清理所有怪兽（场景切换或重新开始时调用）
        /// </summary>
        private void ClearAllMonsters()
        {
            foreach (bwcbMonster monster in _aliveMonsters)
            {
                if (monster != null)
                {
                    Destroy(monster.gameObject);
                }
            }
            _aliveMonsters.Clear();
            _waitingNextWave = false;
            _waveTimer = 0f;
        }

        /// <summary>
        /// Leaving the scene or disabling the spawner removes its monsters, and OnEnable resets the
        /// countdown for the next activation.
        /// </summary>
        private void OnDisable()
        {
            ClearAllMonsters();
        }
    }
}
