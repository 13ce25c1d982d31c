// Scene "talmeza" (talmeza*): a fruit on a platform jumps (twice in the air) over obstacles that fly in from both sides;
// a coin waits above the platform.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the talmeza scene in code: UI panels under one canvas, a platform, and a game manager
    /// whose UI, spawners, score and audio managers are all handed over by direct field assignment.
    /// </summary>
    public static class Talmeza
    {
        public const string Name = "talmeza";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The UI manager lives on the canvas itself, and each control below is created as a
            // child of the panel it belongs to.
            var ui = Kit.Add<talmezaUIManager>("UIManager", canvas);
            ui.mainMenuPanel = Kit.Panel("mainMenuPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.mainMenuPanel.transform, "开始游戏");
            ui.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            ui.finalScoreText = Kit.Add<Text>("finalScoreText", ui.gameOverPanel.transform);
            ui.highScoreText = Kit.Add<Text>("highScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");
            ui.menuButton = Kit.Button("menuButton", ui.gameOverPanel.transform, "主菜单");

            // the platform stands on the "UI" layer, which the fruit's ground check looks at
            var platform = Kit.Go("Platform", null, typeof(SpriteRenderer), typeof(BoxCollider2D));
            platform.layer = LayerMask.NameToLayer("UI");
            // The platform's centre is at y = -3 and its box is 4 x 1, so its top face lies at y =
            // -2.5 and spans x from -2 to 2.
            platform.transform.position = new Vector3(0, -3f);
            platform.GetComponent<BoxCollider2D>().size = new Vector2(4f, 1f);

            var gm = Kit.Add<talmezaGameManager>("GameManager");
            gm.UIManager = ui;
            gm.platform = platform.transform;
            var fruit = Kit.Prefab("Fruit", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(talmezaPlayerController));
            Kit.LeaveEmpty(fruit.GetComponent<talmezaPlayerController>(), "groundCheck");  // the manager adds it with its layer
            // fruitPrefabs holds only this one fruit prefab.
            gm.fruitPrefabs = new[] { fruit };

            // Chained assignment: the local spawner and gm.ObstacleSpawner are the same component.
            var spawner = gm.ObstacleSpawner = Kit.Add<talmezaObstacleSpawner>("ObstacleSpawner");
            var obstacle = Kit.Prefab("Obstacle", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(talmezaObstacle));
            obstacle.GetComponent<CircleCollider2D>().radius = 0.4f;
            spawner.obstaclePrefabs = new[] { obstacle };
            // Both spawn points sit at y = -2; an obstacle of radius 0.4 centred there reaches
            // down to y = -2.4, just 0.1 above the platform's top at -2.5.
            spawner.leftSpawnPoint = Point("LeftSpawnPoint", -10f, -2f);
            spawner.rightSpawnPoint = Point("RightSpawnPoint", 10f, -2f);

            var coins = gm.CoinSpawner = Kit.Add<talmezaCoinSpawner>("CoinSpawner");
            coins.coinPrefab = Kit.Prefab("Coin", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(talmezaCoin));
            // The coin point is at the origin, 3 units above the platform's centre and 2.5 above
            // its top.
            coins.coinSpawnPoint = Point("CoinSpawnPoint", 0f, 0f);

            gm.ScoreManager = Kit.Add<talmezaScoreManager>("ScoreManager");
            gm.AudioManager = Kit.Add<talmezaAudioManager>("AudioManager");
        }

        /// <summary>
        /// Makes an empty named object at world (x, y) with z 0 and returns its transform for a
        /// spawner field.
        /// </summary>
        static Transform Point(string name, float x, float y)
        {
            var t = Kit.Go(name).transform;
            t.position = new Vector3(x, y);
            return t;
        }
    }
}
