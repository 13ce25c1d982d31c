// Scene "Gl" (Gl*, lane race): the player's car at the bottom steers between six lanes while cars and coins come down;
// the distance grows, coins and distances unlock achievement banners, a crash ends the run.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Gl
    {
        public const string Name = "Gl";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            Kit.Set(Kit.Add<GlScreenAdapter>("ScreenAdapter"), "gameCamera", cam);   // first, so the car reads its road width
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<GlUIManager>("UIManager", canvas);
            var start = Kit.Panel("GlStartPanel", canvas);
            var game = Kit.Panel("GlGamePanel", canvas);
            var over = Kit.Panel("GlGameOverPanel", canvas);
            // The panel field names on the UI manager are given as strings.
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "gameOverPanel", over);
            Kit.Set(ui, "startButton", Kit.Button("GlStartButton", start.transform, "开始"));
            Kit.Set(ui, "restartButton", Kit.Button("GlRestartButton", over.transform, "重新开始"));
            Kit.Set(ui, "distanceText", Kit.Add<Text>("GlDistanceText", game.transform));
            Kit.Set(ui, "achievementText", Kit.Add<Text>("GlAchievementText", game.transform));
            // The same left and right buttons go to both the UI manager and the player controller.
            var left = Kit.Button("GlLeftButton", game.transform, "左");
            var right = Kit.Button("GlRightButton", game.transform, "右");
            Kit.Set(ui, "leftButton", left);
            Kit.Set(ui, "rightButton", right);

            var car = Kit.Go("PlayerCar", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(GlPlayerController));
            // The car starts at (0, -3.5) with a 1.2 x 2 box, the same size as the other cars.
            car.transform.position = new Vector3(0f, -3.5f);
            car.GetComponent<BoxCollider2D>().size = new Vector2(1.2f, 2f);
            var player = car.GetComponent<GlPlayerController>();
            Kit.Set(player, "leftButton", left);
            Kit.Set(player, "rightButton", right);

            var spawner = Kit.Add<GlObstacleSpawner>("ObstacleSpawner");
            // The spawner's car list holds one template.
            Kit.Set(spawner, "otherCarPrefabs", new[] { Thing("OtherCar", new Vector2(1.2f, 2f)) });
            Kit.Set(spawner, "coinPrefab", Thing("Coin", new Vector2(0.8f, 0.8f)));
            // The road and the game manager are added last.
            Kit.Add<GlRoadController>("Road");
            Kit.Add<GlGameManager>("GameManager");
        }

        /// <summary>
        /// Thing makes a trigger-box template of the given size, with no script attached.
        /// </summary>
        static GameObject Thing(string name, Vector2 size)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<BoxCollider2D>().size = size;
            return go;
        }
    }
}
