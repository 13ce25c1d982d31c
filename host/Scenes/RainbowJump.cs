// Scene "RainbowJump" (RainbowJump.Scripts): a ball that a tap lifts through rotating rings of four blocks; a block or a
// fall ends the run.
using RainbowJump.Scripts;
using Ball = RainbowJump.Scripts.Player;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class RainbowJump
    {
        public const string Name = "RainbowJump";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var manager = Kit.Add<Manager>("Manager");
            // The AudioSource is added to the manager's own object and stored on the manager.
            manager.audioSource = manager.gameObject.AddComponent<AudioSource>();
            manager.scoreText = Kit.Add<Text>("ScoreText", canvas);
            manager.bestScoreText = Kit.Add<Text>("BestScoreText", canvas);
            var tip = Kit.Add<Text>("StartTip", canvas);
            tip.text = "点击屏幕开始";
            // With raycastTarget off, the tip text does not catch the tap that starts the game.
            tip.raycastTarget = false;
            manager.startTip = tip.gameObject;
            manager.gameOverPanel = Kit.Panel("GameOverPanel", canvas);
            manager.finalScoreText = Kit.Add<Text>("FinalScoreText", manager.gameOverPanel.transform);
            manager.restartButton = Kit.Button("RestartButton", manager.gameOverPanel.transform, "重新开始");

            var settings = Kit.Add<SettingsButton>("SettingsButton", canvas);
            // The sound button gets an empty label. Its Text, found by GetComponentInChildren, is
            // given to the settings component, which can then write the label itself.
            settings.soundToggleButton = Kit.Button("SoundButton", canvas, "");
            ((RectTransform)settings.soundToggleButton.transform).anchoredPosition = new Vector2(860, 490);
            settings.soundButtonText = settings.soundToggleButton.GetComponentInChildren<Text>();

            var ball = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(TrailRenderer), typeof(Ball));
            ball.transform.position = new Vector3(0, -3f);
            var player = ball.GetComponent<Ball>();
            // The player's Rigidbody2D is assigned from the same object, with a gravity scale of
            // 3.
            player.rb = ball.GetComponent<Rigidbody2D>();
            player.rb.gravityScale = 3f;
            player.manager = manager;
            // Manager and player hold references to each other, set here in both directions.
            manager.player = player;

            // a ring: four blocks on a circle of radius 2.5, with gaps between them at the top, bottom and sides
            manager.rings = new[] { Ring("Ring", typeof(Rotator), 3f), Ring("Ring02", typeof(Rotator02), 11f) };
            Kit.Add<SceneCleanup>("SceneCleanup");
        }

        /// <summary>
        /// Ring places blocks at 45°, 135°, 225° and 315° on a radius of 2.5, so each block sits
        /// about 1.77 units along x and along y from the centre (2.5 × cos 45°).
        /// </summary>
        static Transform Ring(string name, System.Type rotator, float y)
        {
            // The rotator type comes from the caller: Ring at y 3 uses Rotator and Ring02 at y 11
            // uses Rotator02.
            var ring = Kit.Go(name, null, rotator).transform;
            ring.position = new Vector3(0, y);
            for (int i = 0; i < 4; i++)
            {
                float a = (45f + 90f * i) * Mathf.Deg2Rad;
                var block = Kit.Go("Block" + i, ring, typeof(SpriteRenderer), typeof(BoxCollider2D));
                // Each block is tagged "Obstacle" and is a 0.6-unit square trigger.
                block.tag = "Obstacle";
                block.GetComponent<BoxCollider2D>().isTrigger = true;
                block.GetComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
                block.transform.localPosition = new Vector3(2.5f * Mathf.Cos(a), 2.5f * Mathf.Sin(a));
            }
            return ring;
        }
    }
}
