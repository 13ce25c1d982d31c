// Scene "lanbevel" (lanbevel*, gravity flip): a block on a grid of 9-unit cells moves left and right and turns gravity
// (the camera turns with it) to slide onto the flag; spikes on the way restart the level. Levels from Resources/Levels.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Lanbevel
    {
        public const string Name = "lanbevel";

        public static void Build()
        {
            var cam = Kit.MainCamera(40f);
            cam.gameObject.AddComponent<lanbevelCameraController>();
            Kit.Add<lanbevelGameManager>("GameManager");
            Kit.Go("LevelCompleteParticleEffect", null, typeof(ParticleSystem));
            var pool = Kit.Add<lanbevelPool>("TilePool");
            // All four tile prefabs get a `SpriteRenderer`. Only `Player` also gets
            // `lanbevelPlayer`.
            pool.tilePrefabs = new[] { Tile("Block"), Tile("Player", typeof(lanbevelPlayer)), Tile("Spike"), Tile("EndFlag") };
            Kit.Add<lanbevelAudioManager>("AudioManager");

            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<lanbevelGameUI>("GameUI", canvas);
            var start = Kit.Panel("StartPanel", canvas);
            ui.startPanel = start;
            ui.startButton = Kit.Button("StartButton", start.transform, "开始游戏");
            var levels = Kit.Panel("LevelPanel", canvas);
            ui.levelPanel = levels;
            ui.levelContainer = Kit.Go("LevelContainer", levels.transform).transform;
            var levelButton = Kit.Prefab("LevelButton", typeof(RectTransform), typeof(Image), typeof(Button));
            // The level button's label is a `TextMeshProUGUI` child, so each instanced button
            // carries its own label.
            Kit.Go("Text", levelButton.transform, typeof(RectTransform), typeof(TextMeshProUGUI));
            ui.levelButtonPrefab = levelButton.GetComponent<Button>();

            var game = Kit.Panel("GamePanel", canvas);
            // The full-screen game panel's image does not catch pointer input.
            game.GetComponent<Image>().raycastTarget = false;
            ui.gamePanel = game;
            ui.levelText = Kit.Add<TextMeshProUGUI>("LevelText", game.transform);
            ui.tutorialText = Kit.Add<TextMeshProUGUI>("TutorialText", game.transform);
            ui.compass = (RectTransform)Kit.Go("Compass", game.transform, typeof(Image)).transform;
            ui.restartButton = Kit.Button("RestartButton", game.transform, "重新开始");
            ui.moveLeftButton = Kit.Button("MoveLeftButton", game.transform, "←");
            ui.moveRightButton = Kit.Button("MoveRightButton", game.transform, "→");
            // There is one gravity button for each of the four directions.
            ui.gravityUpButton = Kit.Button("GravityUpButton", game.transform, "重力↑");
            ui.gravityLeftButton = Kit.Button("GravityLeftButton", game.transform, "重力←");
            ui.gravityRightButton = Kit.Button("GravityRightButton", game.transform, "重力→");
            ui.gravityDownButton = Kit.Button("GravityDownButton", game.transform, "重力↓");
            var win = Kit.Panel("WinPanel", canvas);
            ui.winPanel = win;
            ui.nextLevelButton = Kit.Button("NextLevelButton", win.transform, "下一关");
        }

        /// <summary>
        /// `more` is empty for plain tiles, so the loop adds nothing. Otherwise one component is
        /// added per type given, in order.
        /// </summary>
        static GameObject Tile(string name, params System.Type[] more)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer));
            foreach (var t in more) go.AddComponent(t);
            return go;
        }
    }
}
