// Scene "dy" (dy*, DaVirtualJoystick): big fish eats small fish. The player fish follows the held mouse (or the
// joystick at the bottom left); fish of levels 1-5 swim across from either side.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Dy
    {
        public const string Name = "dy";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<dyGameManager>("GameManager");
            gm.scoreText = Kit.Add<Text>("scoreText", canvas);
            ((RectTransform)gm.scoreText.transform).anchoredPosition = new Vector2(0, 500);
            gm.levelText = Kit.Add<Text>("levelText", canvas);
            ((RectTransform)gm.levelText.transform).anchoredPosition = new Vector2(0, 450);
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.startButton = Kit.Button("startButton", gm.startPanel.transform, "开始游戏");
            gm.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            gm.finalScoreText = Kit.Add<Text>("finalScoreText", gm.gameOverPanel.transform);
            gm.restartButton = Kit.Button("restartButton", gm.gameOverPanel.transform, "再来一局");
            ((RectTransform)gm.restartButton.transform).anchoredPosition = new Vector2(0, -200);

            // The 200 x 200 stick is centred at (-760, -340) from the canvas anchor, so it spans x
            // from -860 to -660 and y from -440 to -240.
            var stick = Kit.Go("VirtualJoystick", canvas, typeof(Image), typeof(DaVirtualJoystick));
            ((RectTransform)stick.transform).sizeDelta = new Vector2(200, 200);
            ((RectTransform)stick.transform).anchoredPosition = new Vector2(-760, -340);
            // The handle is a child of the stick, so it moves within the stick's rect.
            stick.GetComponent<DaVirtualJoystick>().handle = (RectTransform)Kit.Go("Handle", stick.transform, typeof(Image)).transform;
            // With raycasting off on the handle, pointer presses over it reach the joystick's own
            // Image underneath instead of stopping at the handle.
            stick.GetComponent<DaVirtualJoystick>().handle.GetComponent<Image>().raycastTarget = false;

            // A null parent makes the player a world object outside the canvas.
            var player = Kit.Go("PlayerFish", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(dyPlayerFish));
            player.GetComponent<CircleCollider2D>().radius = 0.4f;
            // A kinematic body is moved by script, not by forces or gravity.
            player.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var fish = player.GetComponent<dyPlayerFish>();
            // Range(1, 5) yields 1 through 5, so index 0 holds fish1 and index 4 holds fish5.
            fish.fishSprites = Enumerable.Range(1, 5).Select(i => Sprite.Blank("fish" + i)).ToArray();
            gm.playerFish = fish;

            var enemy = Kit.Prefab("EnemyFish", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(dyEnemyFish));
            // Enemies carry the tag "zhangai", and their trigger box reports overlaps instead of
            // pushing the player.
            enemy.tag = "zhangai";
            enemy.GetComponent<BoxCollider2D>().isTrigger = true;
            // The box is 1 wide and 0.6 tall.
            enemy.GetComponent<BoxCollider2D>().size = new Vector2(1f, 0.6f);
            // The manager gets the dyEnemyFish component of the template, not its GameObject.
            gm.enemyFishPrefab = enemy.GetComponent<dyEnemyFish>();
            // The AudioSource goes on the sound manager's own object.
            Kit.Add<dySoundManager>("SoundManager").gameObject.AddComponent<AudioSource>();
        }
    }
}
