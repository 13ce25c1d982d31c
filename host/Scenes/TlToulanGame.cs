// Scene "tlToulanGame" (tl*): basketball. The ball leaves the spawn point (-6, -3) toward the point where the drag is let
// go, with a force of twice the drag's length; the hoop hangs at (4, 1). World (x, y) is at screen (960 + 108 x, 540 + 108 y).
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the tlToulanGame scene: three UI panels, the game, audio, scene and input managers,
    /// the shooter, and the hoop.
    /// </summary>
    public static class TlToulanGame
    {
        public const string Name = "tlToulanGame";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<tlUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始投篮");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            foreach (var name in new[] { "scoreText", "ballCountText", "comboText", "timerText" })
                Kit.Set(ui, name, Kit.Add<Text>(name, ui.gamePanel.transform));
            ui.comboEffect = Kit.Go("comboEffect", ui.gamePanel.transform);
            // comboEffect is a plain object that holds its text, so both can be switched together.
            ui.comboEffectText = Kit.Add<Text>("comboEffectText", ui.comboEffect.transform);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.resultText = Kit.Add<Text>("resultText", ui.gameOverPanel.transform);
            ui.gradeText = Kit.Add<Text>("gradeText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "再来一局");
            ui.mainMenuButton = Kit.Button("mainMenuButton", ui.gameOverPanel.transform, "返回主页");
            // With raycastTarget off, the panels' images do not block pointer events meant for
            // what lies behind them.
            foreach (var panel in new[] { ui.startPanel, ui.gamePanel, ui.gameOverPanel }) panel.GetComponent<Image>().raycastTarget = false;

            var gm = Kit.Add<tlGameManager>("GameManager");
            gm.uiManager = ui;
            gm.audioManager = Kit.Add<tlAudioManager>("AudioManager");
            Kit.Add<tlSceneManager>("SceneManager");

            var input = Kit.Add<tlInputManager>("InputManager");
            var player = Kit.Go("Shooter", null, typeof(SpriteRenderer), typeof(Animator));
            player.transform.position = new Vector3(-6.5f, -3.5f);
            input.playerAnimator = player.GetComponent<Animator>();
            input.ballSpawnPoint = Kit.Go("BallSpawnPoint").transform;
            // The spawn point is half a unit right of and above the shooter at (-6.5, -3.5); by
            // the header's mapping it is at screen (960 - 648, 540 - 324) = (312, 216).
            input.ballSpawnPoint.position = new Vector3(-6f, -3f);
            // The input manager gets the scene camera, created first, here.
            input.gameCamera = cam;
            input.trajectoryLine = Kit.Go("TrajectoryLine", null, typeof(LineRenderer), typeof(tlTrajectoryLine)).GetComponent<tlTrajectoryLine>();
            var ball = Kit.Prefab("Basketball", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(tlBasketball));
            // A ball of radius 0.25 is half a unit across.
            ball.GetComponent<CircleCollider2D>().radius = 0.25f;
            input.basketballPrefab = ball;

            // the hoop makes its own score zone (a trigger of radius 1) and rim
            var basket = Kit.Go("Basket", null, typeof(SpriteRenderer), typeof(tlBasket));
            // The hoop is 10 units right of and 4 above the spawn point; on screen it is at (960 +
            // 432, 540 + 108) = (1392, 648).
            basket.transform.position = new Vector3(4f, 1f);
            Kit.LeaveEmpty(basket.GetComponent<tlBasket>(), "scoreZone", "rimCollider");
        }
    }
}
