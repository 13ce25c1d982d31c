// Scene "Cf" (Cf*): a catcher at the bottom moved by the arrows or two hold buttons; fruit and bombs fall from above.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Cf scene: start and game panels, two hold buttons, the catcher, and a spawner
    /// with two fruit prefabs and a bomb prefab.
    /// </summary>
    public static class Cf
    {
        public const string Name = "Cf";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<CfGameUIManager>("GameUIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            // The left and right hold buttons sit mirrored at x -700 and 700; HoldButton puts both
            // at y -400.
            ui.leftButton = HoldButton("leftButton", ui.gamePanel.transform, true, -700);
            ui.rightButton = HoldButton("rightButton", ui.gamePanel.transform, false, 700);

            var gm = Kit.Add<CfGameManager>("GameManager");
            // The score text lives on the game panel, but it is handed to the game manager rather
            // than the UI manager.
            gm.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);

            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(CfPlayerController));
            player.tag = "Player";
            player.transform.position = new Vector3(0, -3.5f);
            // A 2 by 1 box gives the catcher a catch area twice as wide as it is tall.
            player.GetComponent<BoxCollider2D>().size = new Vector2(2f, 1f);
            gm.player = player.GetComponent<CfPlayerController>();

            ui.fruitSpawner = Kit.Add<CfFruitSpawner>("FruitSpawner");
            // All three items come from Item, and only the bomb gets isBomb set to true.
            ui.fruitSpawner.fruits = new[] { Item("Apple", false), Item("Banana", false) };
            ui.fruitSpawner.bomb = Item("Bomb", true);
        }

        /// <summary>
        /// Makes an arrow-labelled button at (x, -400) with a CfButtonController; isLeftButton
        /// records which direction the button is.
        /// </summary>
        static CfButtonController HoldButton(string name, Transform parent, bool left, float x)
        {
            var b = Kit.Button(name, parent, left ? "←" : "→");
            ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
            var hold = b.gameObject.AddComponent<CfButtonController>();
            hold.isLeftButton = left;
            return hold;
        }

        static GameObject Item(string name, bool bomb)
        {
            // Each item is a 0.4-radius trigger, so catches and misses are reported as overlaps,
            // not collisions.
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(CfFruit));
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.GetComponent<CircleCollider2D>().radius = 0.4f;
            go.GetComponent<CfFruit>().isBomb = bomb;
            return go;
        }
    }
}
