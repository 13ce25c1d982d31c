// Scene "Hd" (Hd*): merge fruits. A box from x -5 to 5 with its floor at y -4; the fruit is held at the spawn point
// (0, 6), moved by the buttons or the arrows and dropped; fruits over the line y 7 end the game.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Hd
    {
        public const string Name = "Hd";

        public static void Build()
        {
            Kit.MainCamera(8f);
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<HdUIController>("UIController", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            // With `raycastTarget` off, the full-screen panel's own image does not catch pointer
            // input.
            ui.gamePanel.GetComponent<Image>().raycastTarget = false;
            ui.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            ui.nextFruitText = Kit.Add<Text>("nextFruitText", ui.gamePanel.transform);
            var input = Kit.Add<HdInputController>("InputController");
            foreach (var (name, x) in new[] { ("leftButton", -800f), ("rightButton", -500f), ("dropButton", 700f) })
            {
                var b = Kit.Button(name, ui.gamePanel.transform, name == "dropButton" ? "放下" : name == "leftButton" ? "←" : "→");
                ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
                Kit.Set(input, name, b);
            }
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            Kit.Add<Text>("gameOverText", ui.gameOverPanel.transform).text = "游戏结束";
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");
            ui.winPanel = Kit.Panel("winPanel", canvas);
            Kit.Add<Text>("winText", ui.winPanel.transform).text = "合成大西瓜！";
            ui.playAgainButton = Kit.Button("playAgainButton", ui.winPanel.transform, "再玩一次");
            var score = Kit.Add<HdScoreManager>("ScoreManager", canvas);
            score.highScoreText = Kit.Add<Text>("highScoreText", ui.gamePanel.transform);

            var gm = Kit.Add<HdGameManager>("GameManager");
            gm.uiController = ui;
            gm.scoreManager = score;
            gm.inputController = input;
            var spawn = Kit.Go("SpawnPoint").transform;
            spawn.position = new Vector3(0, 6f);
            gm.spawnPoint = spawn;
            // one prefab per fruit type, in the enum's order, growing with it
            gm.fruitPrefabs = System.Enum.GetValues(typeof(HdFruit.FruitType)).Cast<HdFruit.FruitType>().Select(t =>
            {
                var f = Kit.Prefab(t.ToString(), typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(HdFruit));
                f.GetComponent<CircleCollider2D>().radius = 0.3f + 0.12f * (int)t;
                f.GetComponent<HdFruit>().fruitType = t;
                return f;
            }).ToArray();

            // The floor is centred at y -4.5 with height 1, so its top is at -4. Its width of 12
            // spans x -6 to 6, under both walls. The walls, 1 wide at x ±5.5, leave inner faces at
            // ±5. Their height of 16 centred on y 3 spans -5 to 11, which reaches above the spawn
            // point at 6 and the line at 7.
            foreach (var (name, pos, size) in new[] { ("Floor", new Vector2(0, -4.5f), new Vector2(12, 1)),
                ("LeftWall", new Vector2(-5.5f, 3), new Vector2(1, 16)), ("RightWall", new Vector2(5.5f, 3), new Vector2(1, 16)) })
            {
                var wall = Kit.Go(name, null, typeof(BoxCollider2D));
                wall.transform.position = pos;
                wall.GetComponent<BoxCollider2D>().size = size;
            }
            Kit.Add<HdEffectsManager>("EffectsManager").mergeEffectPrefab = Kit.Prefab("MergeEffect", typeof(ParticleSystem));
        }
    }
}
