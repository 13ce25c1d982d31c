// Scene "xiaomaokongzhiqi" (Baohu, protect the kitten): obstacles fall from the top; a shield dragged left and right knocks
// them away from the cat at the bottom. World x maps to screen x as 960 + 108 x.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Xiaomaokongzhiqi
    {
        public const string Name = "xiaomaokongzhiqi";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<BaohuGameUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.finalScoreText = Kit.Add<Text>("finalScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");

            var game = Kit.Add<xiaomaokongzhiqi>("GameController");
            game.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            game.catMessageText = Kit.Add<Text>("catMessageText", ui.gamePanel.transform);

            // two kinds of falling obstacle, solid so that they bounce off the shield and hit the cat
            var spawner = Kit.Add<ObstacleSpawner>("ObstacleSpawner");
            spawner.transform.position = new Vector3(0, 5.5f);
            spawner.obstaclePrefabs = new[] { Obstacle("Stone", 0.4f), Obstacle("Box", 0.5f) };

            var shield = Kit.Go("Shield", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(Shield));
            shield.transform.position = new Vector3(0, -2.5f);
            shield.GetComponent<BoxCollider2D>().size = new Vector2(2.5f, 0.4f);
            var cat = Kit.Go("Cat", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Cat));
            cat.tag = "Player";
            cat.transform.position = new Vector3(0, -4f);
            cat.GetComponent<BoxCollider2D>().size = new Vector2(1.5f, 1f);
        }

        static GameObject Obstacle(string name, float radius)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D));
            go.GetComponent<CircleCollider2D>().radius = radius;
            return go;
        }
    }
}
