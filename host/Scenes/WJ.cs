// Scene "WJ" (WJ_*): a 3D three-lane runner along +z (lanes at x = -4, 0, 4); road modules of 20 carry obstacles and coins.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the WJ scene: Build assigns the public fields of each script directly,
    /// rather than by field-name strings as some other scene builders here do.
    /// </summary>
    public static class WJ
    {
        public const string Name = "WJ";

        /// <summary>
        /// Order matters inside Build: each panel is created before the buttons and texts parented
        /// under it, and the player and the UI panels exist before the game manager and road
        /// generator that receive them.
        /// </summary>
        public static void Build()
        {
            var canvas = Kit.Canvas().transform;
            // The UI manager sits on the canvas object itself, so mainCanvas is read back from
            // that same transform.
            var ui = Kit.Add<WJ_UIManager>("UIManager", canvas);
            ui.mainCanvas = canvas.GetComponent<Canvas>();
            ui.startPanel = Kit.Panel("StartPanel", canvas);
            ui.gamePanel = Kit.Panel("GamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("GameOverPanel", canvas);
            ui.startGameButton = Kit.Button("StartGameButton", ui.startPanel.transform, "开始游戏");
            ui.leftButton = Kit.Button("LeftButton", ui.gamePanel.transform, "左");
            ui.rightButton = Kit.Button("RightButton", ui.gamePanel.transform, "右");
            ui.restartButton = Kit.Button("RestartButton", ui.gameOverPanel.transform, "重新开始");

            // The player is created at the scene root with a CharacterController beside its
            // controller script, and is then tagged "Player".
            var player = Kit.Go("Player", null, typeof(CharacterController), typeof(WJ_PlayerController));
            player.tag = "Player";

            var gm = Kit.Add<WJ_GameManager>("GameManager");
            gm.startPanel = ui.startPanel;
            gm.gamePanel = ui.gamePanel;
            gm.gameOverPanel = ui.gameOverPanel;
            gm.playerController = player.GetComponent<WJ_PlayerController>();
            // The score text is a child of the game panel and the final score a child of the
            // game-over panel, so each is hidden whenever its panel is inactive.
            gm.scoreText = Kit.Add<Text>("ScoreText", ui.gamePanel.transform);
            gm.finalScoreText = Kit.Add<Text>("FinalScoreText", ui.gameOverPanel.transform);
            gm.achievementParent = Kit.Go("Achievements", canvas).transform;
            // The achievement prefab carries a RectTransform so that its instances can be laid out
            // as UI under achievementParent, which is a child of the canvas.
            gm.achievementPrefab = Kit.Prefab("Achievement", typeof(RectTransform), typeof(Text), typeof(WJ_AchievementPrefab));

            // a module with obstacles: lane points left to right, obstacles 2 x 2 x 2, coins above the lane
            var module = Kit.Prefab("RoadModule", typeof(MeshRenderer), typeof(WJ_ObstacleManager), typeof(WJ_RoadModule));
            var lanes = module.GetComponent<WJ_RoadModule>();
            // The lane points are children of the module at local x -4, 0 and 4, all at y 1, so
            // every spawned module carries its own three lanes wherever it is placed.
            lanes.leftLanePoint = LanePoint("LeftLanePoint", module, -4f);
            lanes.middleLanePoint = LanePoint("MiddleLanePoint", module, 0f);
            lanes.rightLanePoint = LanePoint("RightLanePoint", module, 4f);
            var obstacles = module.GetComponent<WJ_ObstacleManager>();
            // The static and moving obstacle arrays each hold one prefab, and Solid builds both
            // the same way: the same tag, the same 2-unit trigger cube. Only their names differ.
            obstacles.staticObstaclePrefabs = new[] { Solid("Obstacle", "zhangai", 2f) };
            obstacles.movingObstaclePrefabs = new[] { Solid("MovingObstacle", "zhangai", 2f) };
            // The coin is a 1-unit cube, half the obstacle size, with its own tag.
            obstacles.coinPrefab = Solid("Coin", "jinbi", 1f);

            var road = Kit.Add<WJ_RoadGenerator>("RoadGenerator");
            // There is one module with lane points and obstacles. The simple module has only a
            // MeshRenderer, with no WJ_ObstacleManager or lane points.
            road.roadModulePrefabs = new[] { module };
            road.simpleRoadModulePrefabs = new[] { Kit.Prefab("SimpleRoadModule", typeof(MeshRenderer)) };
            road.moduleParent = Kit.Go("Road").transform;
            // The generator holds the player's transform, and the game manager in turn holds the
            // generator.
            road.playerTransform = player.transform;
            gm.roadGenerator = road;

            Kit.Add<WJ_AudioManager>("AudioManager");
        }

        /// <summary>
        /// Creates an empty child of the module, offset to (x, 1, 0) from the module's origin, and
        /// returns its transform.
        /// </summary>
        static Transform LanePoint(string name, GameObject module, float x)
        {
            var t = Kit.Go(name, module.transform).transform;
            t.localPosition = new Vector3(x, 1f, 0f);
            return t;
        }

        /// <summary>
        /// Builds a prefab with a renderer and a trigger box collider, applies the given tag, and
        /// scales it uniformly by size.
        /// </summary>
        static GameObject Solid(string name, string tag, float size)
        {
            var go = Kit.Prefab(name, typeof(MeshRenderer), typeof(BoxCollider));
            go.tag = tag;
            // As a trigger, the collider does not physically block the player's
            // CharacterController; contacts are reported as trigger events instead.
            go.GetComponent<BoxCollider>().isTrigger = true;
            go.transform.localScale = Vector3.one * size;
            return go;
        }
    }
}
