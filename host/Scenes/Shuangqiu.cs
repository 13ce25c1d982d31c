// Scene "shuangqiu" (SpinDots, sqtz*): two balls spin round a centre; a tap turns them the other way, falling obstacles
// end the game, gold adds a coin, each obstacle passed scores.
using SpinDots;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Shuangqiu
    {
        public const string Name = "shuangqiu";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<sqtzUIManager>("UIManager", canvas);
            // the main UI holds no Image of its own, so a tap beside its buttons reaches the game
            ui.mainCanvas = Kit.Go("MainUI", canvas);
            // The header, texts, buttons and menu buttons are all created under this MainUI
            // object.
            var main = ui.mainCanvas.transform;
            ui.header = Kit.Go("Header", main);
            // The score text is the only text here that also gets an Animator.
            ui.score = Kit.Go("ScoreText", ui.header.transform, typeof(Text), typeof(Animator)).GetComponent<Text>();
            ui.bestScore = Kit.Add<Text>("BestScoreText", ui.header.transform);
            ui.coinText = Kit.Add<Text>("CoinText", ui.header.transform);
            ui.title = Kit.Add<Text>("Title", main).gameObject;
            ui.title.GetComponent<Text>().text = "双球";
            ui.newBestScore = Kit.Add<Text>("NewBestScore", main).gameObject;
            ui.newBestScore.GetComponent<Text>().text = "新纪录!";
            ui.gameplayInstructions = Kit.Add<Text>("GameplayInstructions", main).gameObject;
            ui.gameplayInstructions.GetComponent<Text>().text = "点击屏幕让双球反向旋转，躲开障碍，吃金币";
            var play = Kit.Button("PlayButton", main, "开始");
            play.onClick.AddListener(ui.StartGame);
            ui.playBtn = play.gameObject;
            var restart = Kit.Button("RestartButton", main, "重新开始");
            restart.onClick.AddListener(ui.RestartGame);
            ui.restartBtn = restart.gameObject;
            ui.menuButtons = Kit.Go("MenuButtons", main);
            Kit.Button("ExitButton", ui.menuButtons.transform, "退出").onClick.AddListener(ui.ReturnToMainScene);
            // Character selection is placed under the canvas itself, beside MainUI rather than
            // inside it.
            ui.characterSelectionUI = Kit.Go("CharacterSelectionUI", canvas);

            var player = Kit.Add<sqtzPlayerController>("Player");
            player.transform.position = new Vector3(0f, -3f);
            // The two balls sit at local x -1 and 1, two units apart and centred on the player
            // object at (0, -3).
            foreach (var x in new[] { -1f, 1f })
                Kit.Go(x < 0 ? "BallLeft" : "BallRight", player.transform, typeof(SpriteRenderer), typeof(TrailRenderer)).transform.localPosition = new Vector3(x, 0f);

            // All six components share one object, and gm is read from it.
            var managers = Kit.Go("GameManager", null, typeof(sqtzGameManager), typeof(sqtzScoreManager), typeof(sqtzCoinManager), typeof(AudioSource), typeof(sqtzSoundManager), typeof(sqtzSceneManager));
            var gm = managers.GetComponent<sqtzGameManager>();
            gm.player = player;
            // Both obstacle templates are tagged "Obstacle". The plain one is 0.8 by 0.4; the
            // spinning one is a 0.6 square that also carries sqtzRotateObstacle.
            gm.obstaclePrefabs = new[] { Falling("Obstacle", "Obstacle", new Vector2(0.8f, 0.4f)), Falling("SpinningObstacle", "Obstacle", new Vector2(0.6f, 0.6f), typeof(sqtzRotateObstacle)) };
            // Index 1 is the spinning template, the only one given sqtzRotateObstacle, so its
            // angular speed is set to 2 here.
            gm.obstaclePrefabs[1].GetComponent<sqtzRotateObstacle>().angularSpeed = 2f;
            gm.goldPrefab = Falling("Gold", "Gold", new Vector2(0.4f, 0.4f));
        }

        /// <summary>
        /// Falling builds a template with a sprite and a trigger box of the given size, adds any
        /// extra component types passed to it, and sets the tag.
        /// </summary>
        static GameObject Falling(string name, string tag, Vector2 size, params System.Type[] more)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D));
            foreach (var t in more) go.AddComponent(t);
            go.tag = tag;
            var box = go.GetComponent<BoxCollider2D>(); box.size = size; box.isTrigger = true;
            return go;
        }
    }
}
