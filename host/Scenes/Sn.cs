// Scene "Sn" (Sn*): snake on a 1.5-unit grid that wraps at the screen's edges; a wall of five blocks ("qiang") above the
// start, one food ("Pin") that moves on when eaten, a joystick at the bottom left (a drag from it steers).
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Host.Scenes
{
    public static class Sn
    {
        public const string Name = "Sn";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas();
            var ui = Kit.Add<SnUIManager>("UIManager", canvas.transform);
            // The CanvasScaler is read from the canvas object and stored on the UI manager.
            ui.canvasScaler = canvas.GetComponent<CanvasScaler>();
            ui.scoreText = Kit.Add<TextMeshProUGUI>("scoreText", canvas.transform);
            ((RectTransform)ui.scoreText.transform).anchoredPosition = new Vector2(0, 500);
            ui.levelDisplayText = Kit.Add<TextMeshProUGUI>("levelDisplayText", canvas.transform);
            ((RectTransform)ui.levelDisplayText.transform).anchoredPosition = new Vector2(600, 500);
            // The level-up overlay ignores raycasts and is hidden only after its text has been
            // added.
            ui.levelUpEffect = Kit.Panel("levelUpEffect", canvas.transform);
            ui.levelUpEffect.GetComponent<Image>().raycastTarget = false;
            ui.levelText = Kit.Add<TextMeshProUGUI>("levelText", ui.levelUpEffect.transform);
            ui.levelUpEffect.SetActive(false);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas.transform);
            Kit.Add<TextMeshProUGUI>("gameOverText", ui.gameOverPanel.transform).text = "游戏结束";
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");
            ui.exitButton = Kit.Button("exitButton", ui.gameOverPanel.transform, "退出");
            ((RectTransform)ui.exitButton.transform).anchoredPosition = new Vector2(0, -150);

            // The joystick area is a 150-unit square at (-760, -340), toward the bottom left of
            // the screen.
            var stick = Kit.Go("joystickArea", canvas.transform, typeof(Image));
            ((RectTransform)stick.transform).sizeDelta = new Vector2(150, 150);
            ((RectTransform)stick.transform).anchoredPosition = new Vector2(-760, -340);
            var handle = Kit.Go("joystickHandle", stick.transform, typeof(Image));
            // With raycastTarget off on the handle, a touch on it lands on the area's Image
            // instead.
            handle.GetComponent<Image>().raycastTarget = false;

            var snake = Kit.Add<SnSnake>("Snake");
            snake.joystickArea = (RectTransform)stick.transform;
            snake.joystickHandle = (RectTransform)handle.transform;
            snake.snakeHeadPrefab = Kit.Prefab("SnakeHead", typeof(SpriteRenderer), typeof(BoxCollider2D));
            snake.snakeBodyPrefab = Kit.Prefab("SnakeBody", typeof(SpriteRenderer), typeof(BoxCollider2D));
            // Only the body template's box is set to 0.8; the head keeps the collider's default
            // size.
            snake.snakeBodyPrefab.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);

            var food = Kit.Go("Food", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(SnFood));
            // The food is tagged "Pin" and made a 0.8 trigger, the same box size as a body
            // segment.
            food.tag = "Pin";
            food.GetComponent<BoxCollider2D>().isTrigger = true;
            food.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            food.GetComponent<SnFood>().snake = snake;
            // i runs from -2 to 2, so the five walls, named Wall0 to Wall4, sit at x -3, -1.5, 0,
            // 1.5 and 3 at y 3, one 1.5-unit grid step apart.
            for (int i = -2; i <= 2; i++)
            {
                var wall = Kit.Go("Wall" + (i + 2), null, typeof(SpriteRenderer), typeof(BoxCollider2D));
                wall.tag = "qiang";
                wall.transform.position = new Vector3(1.5f * i, 3f);
            }

            // The game manager gets the snake, the food component and the UI manager.
            var gm = Kit.Add<SnGameManager>("GameManager");
            gm.snake = snake;
            gm.food = food.GetComponent<SnFood>();
            gm.uiManager = ui;
            // The audio manager gets an AudioSource added to its own object.
            Kit.Add<AudioManager>("AudioManager").gameObject.AddComponent<AudioSource>();
        }
    }
}
