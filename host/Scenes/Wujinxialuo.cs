// Scene "wujinxialuo" (Ns*): an endless fall; platforms (plain, bouncy, deadly) and coins rise from below, and the
// left and right buttons move the player for a moment each tap.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the wujinxialuo scene. Most references are set through Kit.Set by field
    /// name, so renaming a field in an Ns script also means changing the matching string here.
    /// </summary>
    public static class Wujinxialuo
    {
        public const string Name = "wujinxialuo";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            // NsCamera is added to the existing main camera rather than to a new object.
            cam.gameObject.AddComponent<NsCamera>();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<NsGameManager>("GameManager");
            Kit.Set(gm, "floorText", Kit.Add<Text>("FloorText", canvas));
            Kit.Set(gm, "coinText", Kit.Add<Text>("CoinText", canvas));
            var over = Kit.Panel("GameOverPanel", canvas);
            Kit.Set(gm, "gameOverPanel", over);
            Kit.Add<Text>("Title", over.transform).text = "游戏结束";
            Kit.Set(gm, "finalText", Kit.Add<Text>("FinalText", over.transform));
            Kit.Set(gm, "restartButton", Kit.Button("RestartButton", over.transform, "重新开始"));
            // Each tuple gives a button name, its ButtonType and its x position. The two buttons
            // mirror each other at x = -700 and 700, both at y = -400.
            foreach (var (name, type, x) in new[] { ("LeftButton", NsButtonController.ButtonType.Left, -700f), ("RightButton", NsButtonController.ButtonType.Right, 700f) })
            {
                // Each button is a plain Image plus NsButtonController, with no Button component,
                // so the controller alone handles its input.
                var b = Kit.Go(name, canvas, typeof(Image), typeof(NsButtonController));
                ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
                b.GetComponent<NsButtonController>().buttonType = type;
            }
            Kit.Add<NsAudioManager>("AudioManager");

            // The player collider is 0.6 x 0.8. A gravityScale of 3 gives three times the
            // project's 2D gravity, and freezeRotation keeps the body upright when it lands on
            // platform edges.
            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(NsPlayer));
            player.tag = "Player";
            player.GetComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.8f);
            player.GetComponent<Rigidbody2D>().gravityScale = 3f;
            player.GetComponent<Rigidbody2D>().freezeRotation = true;
            Kit.Set(gm, "player", player.GetComponent<NsPlayer>());

            Kit.Set(gm, "platformPrefab", Platform("Platform", typeof(NsPlatform)));
            // Platform returns the component of the script type it was given, so this cast to
            // NsBouncyPlatform holds. The bounce forces are 14 and 12.
            var bouncy = (NsBouncyPlatform)Platform("BouncyPlatform", typeof(NsBouncyPlatform));
            bouncy.bounceForce = 14f;
            bouncy.minBounceForce = 12f;
            Kit.Set(gm, "bouncyPlatformPrefab", bouncy);
            Kit.Set(gm, "deadlyPlatformPrefab", Platform("DeadlyPlatform", typeof(NsDeadlyPlatform)));
            // The coin is a trigger circle of radius 0.3, so the player passes through it instead
            // of landing on it.
            var coin = Kit.Prefab("Coin", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(NsCoin));
            coin.GetComponent<CircleCollider2D>().isTrigger = true;
            coin.GetComponent<CircleCollider2D>().radius = 0.3f;
            // As with the platforms, the manager receives the NsCoin component rather than the
            // GameObject.
            Kit.Set(gm, "coinPrefab", coin.GetComponent<NsCoin>());
        }

        /// <summary>
        /// Builds a prefab with a sprite, a 2 x 0.3 box collider and the given script, and returns
        /// that script's component. All three platform kinds share this collider size.
        /// </summary>
        static Component Platform(string name, System.Type script)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D), script);
            go.GetComponent<BoxCollider2D>().size = new Vector2(2f, 0.3f);
            return go.GetComponent(script);
        }
    }
}
