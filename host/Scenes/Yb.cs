// Scene "Yb" (Yb*): a row of platforms one or two steps apart, some with a coin; the player hops one or two steps
// with two buttons, and the camera follows along x.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Yb
    {
        public const string Name = "Yb";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = canvas.gameObject.AddComponent<YbUIManager>();
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始游戏"));
            var game = Kit.Panel("GamePanel", canvas);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "scoreText", Kit.Add<Text>("ScoreText", game.transform));
            Kit.Set(ui, "oneStepButton", Kit.Button("OneStepButton", game.transform, "一步"));
            Kit.Set(ui, "twoStepButton", Kit.Button("TwoStepButton", game.transform, "两步"));
            var over = Kit.Panel("GameOverPanel", canvas);
            Kit.Set(ui, "gameOverPanel", over);
            Kit.Set(ui, "finalScoreText", Kit.Add<Text>("FinalScoreText", over.transform));
            Kit.Set(ui, "restartButton", Kit.Button("RestartButton", over.transform, "重新开始"));

            Kit.Add<YbObjectPool>("ObjectPool");
            var gen = Kit.Add<YbPlatformGenerator>("PlatformGenerator");
            var platform = Kit.Prefab("Platform", typeof(SpriteRenderer), typeof(BoxCollider2D));
            platform.tag = "qiang";
            Kit.Set(gen, "platformPrefab", platform);
            Kit.Set(gen, "platformSizeX", 1.5f);
            var coin = Kit.Prefab("Coin", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(kpCoin));   // a trigger tagged "jinbi"
            coin.GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            Kit.Set(gen, "coinPrefab", coin);

            // the player stays off the Default layer that its landing ray looks for
            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(YbPlayer));
            player.layer = LayerMask.NameToLayer("Player");
            player.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            player.transform.position = new Vector3(-6f, 0f);
            Kit.LeaveEmpty(player.GetComponent<YbPlayer>(), "scoreEffectPrefab");

            var gm = Kit.Add<YbGameManager>("GameManager");
            gm.gameObject.AddComponent<AudioSource>();
            Kit.Set(gm, "player", player.GetComponent<YbPlayer>());
            Kit.Set(gm, "platformGenerator", gen);
            Kit.Set(gm, "uiManager", ui);
            Kit.Set(gm, "cameraTransform", cam.transform);
            Kit.Add<EvdeRen.AudioConfig>("AudioConfig");   // the hop's charge and landing sounds
        }
    }
}
