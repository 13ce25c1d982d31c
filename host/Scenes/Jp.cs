// Scene "Jp" (Jp*): a basket at the bottom moved by two hold buttons or the arrows; the catch button or Space takes an
// apple that is inside it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Jp
    {
        public const string Name = "Jp";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<JpGameManager>("GameManager");

            var ui = Kit.Add<JpUIManager>("UIManager", canvas);
            var startPanel = Kit.Panel("StartPanel", canvas);
            Kit.Set(ui, "startPanel", startPanel);
            Kit.Set(ui, "titleText", Kit.Add<Text>("titleText", startPanel.transform));
            Kit.Set(ui, "startButton", Kit.Button("startButton", startPanel.transform, "开始游戏"));
            var gamePanel = Kit.Panel("GamePanel", canvas);
            Kit.Set(ui, "gamePanel", gamePanel);
            Kit.Set(ui, "scoreText", Kit.Add<Text>("scoreText", gamePanel.transform));
            Kit.Set(gm, "uiManager", ui);

            foreach (var (name, x) in new[] { ("LeftButton", -800f), ("RightButton", -500f), ("CatchButton", 700f) })
            {
                var b = Kit.Button(name, gamePanel.transform, name == "CatchButton" ? "接" : name == "LeftButton" ? "←" : "→");
                ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
                Kit.Set(gm, name == "LeftButton" ? "leftMoveButton" : name == "RightButton" ? "rightMoveButton" : "catchButton", b);
            }

            var basket = Kit.Go("Basket", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(JpBasketController));
            // The basket's box is 2 wide and 1 high. An apple of radius 0.4 is 0.8 across, so it
            // fits inside with room to spare.
            basket.GetComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            Kit.Set(gm, "basketController", basket.GetComponent<JpBasketController>());

            var apple = Kit.Prefab("Apple", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(JpAppleController));
            apple.GetComponent<CircleCollider2D>().radius = 0.4f;
            // The spawner gets the apple prefab and is then itself handed to the manager, as is
            // the audio manager on the next line.
            var spawner = Kit.Add<JpAppleSpawner>("AppleSpawner");
            Kit.Set(spawner, "applePrefab", apple);
            Kit.Set(gm, "appleSpawner", spawner);
            Kit.Set(gm, "audioManager", Kit.Add<JpAudioManager>("AudioManager"));
        }
    }
}
