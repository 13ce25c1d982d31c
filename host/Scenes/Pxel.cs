// Scene "pxel" (pxel*): a paddle at the bottom moved by two hold buttons or the arrows catches falling coins and stars.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Pxel builds the scene in code: Build creates each object and hands it to the game manager
    /// with Kit.Set, so each string it passes has to match the name of a member on the receiving
    /// component.
    /// </summary>
    public static class Pxel
    {
        public const string Name = "pxel";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The manager is created before the panels and buttons, so each of them can be handed
            // to it as soon as it is made.
            var gm = Kit.Add<pxelGameManager>("GameManager");
            var startPanel = Kit.Panel("StartPanel", canvas);
            var gamePanel = Kit.Panel("GamePanel", canvas);
            Kit.Set(gm, "pxelStartPanel", startPanel);
            Kit.Set(gm, "pxelGamePanel", gamePanel);
            Kit.Set(gm, "pxelStartButton", Kit.Button("StartButton", startPanel.transform, "开始游戏"));
            Kit.Set(gm, "pxelScoreText", Kit.Add<Text>("ScoreText", gamePanel.transform));
            // Both hold buttons come from one loop. Each tuple gives a name and an x offset; for
            // example, ("LeftButton", -700) puts that button 700 units left of centre at y -400.
            // The name then picks both the arrow label and the manager field it is stored in.
            foreach (var (name, x) in new[] { ("LeftButton", -700f), ("RightButton", 700f) })
            {
                var b = Kit.Button(name, gamePanel.transform, name == "LeftButton" ? "←" : "→");
                ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
                Kit.Set(gm, name == "LeftButton" ? "pxelLeftButton" : "pxelRightButton", b);
            }
            var back = Kit.Button("ReturnButton", gamePanel.transform, "返回");
            ((RectTransform)back.transform).anchoredPosition = new Vector2(-850, 480);
            // The return button is the only one that gets a listener here; the start, left and
            // right buttons are only handed to the manager.
            back.onClick.AddListener(gm.pxelReturnToMainScene);

            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(pxelPlayerController));
            // The paddle's box is 2 units wide and 0.5 high, four times its height in width.
            player.GetComponent<BoxCollider2D>().size = new Vector2(2f, 0.5f);
            Kit.Set(gm, "pxelPlayer", player.GetComponent<pxelPlayerController>());
            var spawn = Kit.Go("PlayerSpawnPoint").transform;
            // The spawn point sits 4 units below the origin. The manager receives this transform,
            // not a position on the player.
            spawn.position = new Vector3(0, -4f);
            Kit.Set(gm, "pxelPlayerSpawnPoint", spawn);
            // Falling items get their own empty root object, which is passed to the manager.
            Kit.Set(gm, "pxelFallingRoot", Kit.Go("FallingItems").transform);
            // Each list holds a single template; a star is worth 20, twice a coin's 10.
            Kit.Set(gm, "pxelCoinPrefabs", new List<pxelFallingItem> { Item("Coin", pxelItemType.Coin, 10) });
            Kit.Set(gm, "pxelStarPrefabs", new List<pxelFallingItem> { Item("Star", pxelItemType.Star, 20) });
        }

        /// <summary>
        /// Item makes one falling-item template: a circle collider of radius 0.3, with the item
        /// type and score written onto its pxelFallingItem component.
        /// </summary>
        static pxelFallingItem Item(string name, pxelItemType type, int score)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(pxelFallingItem));
            go.GetComponent<CircleCollider2D>().radius = 0.3f;
            var item = go.GetComponent<pxelFallingItem>();
            Kit.Set(item, "pxelItemType", type);
            Kit.Set(item, "pxelScoreValue", score);
            return item;
        }
    }
}
