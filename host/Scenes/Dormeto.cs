// Scene "dormeto" (GameControl): a Flappy bird; taps lift it, a passed column scores, the ground ends the run, a tap restarts.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Dormeto
    {
        public const string Name = "dormeto";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gc = Kit.Add<GameControl>("GameControl", canvas);
            Kit.Add<Text>("Start", canvas).text = "点击开始";
            gc.highScoreText = Kit.Add<Text>("HighScoreText", canvas);
            gc.scoreText = Kit.Add<Text>("ScoreText", canvas);
            gc.scoreText.gameObject.SetActive(false);
            gc.gameOverText = Kit.Go("GameOverText", canvas, typeof(Text));
            gc.gameOverText.GetComponent<Text>().text = "游戏结束";
            gc.gameOverText.SetActive(false);
            gc.restartButton = Kit.Button("RestartButton", canvas, "重新开始");
            // a tip that GameTipManager fades out 1.5 s after the clock runs (the bird holds the time until the first tap)
            var tip = Kit.Panel("TipPanel", canvas);
            Kit.Add<Text>("TipText", tip.transform).text = "点击屏幕让小鸟飞，穿过柱子得分";
            Kit.Add<GameTipManager>("GameTipManager", canvas).tipPanel = tip;

            var bird = Kit.Prefab("Bird", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Animator), typeof(Bird));
            bird.tag = "Player";
            bird.GetComponent<CircleCollider2D>().radius = 0.2f;
            gc.birdPrefab = bird;

            // a column pair: solid top and bottom around a trigger gap that scores
            var column = Kit.Prefab("Columns", typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(ScrollingObject), typeof(Column));
            column.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var gap = column.GetComponent<BoxCollider2D>(); gap.isTrigger = true; gap.size = new Vector2(0.2f, 3f);
            foreach (var (name, y) in new[] { ("ColumnTop", 4.5f), ("ColumnBottom", -4.5f) })
                Kit.Go(name, column.transform, typeof(SpriteRenderer), typeof(BoxCollider2D)).transform.localPosition = new Vector3(0, y);
            foreach (var c in column.GetComponentsInChildren<BoxCollider2D>(true)) if (!c.isTrigger) c.size = new Vector2(1f, 6f);
            Kit.Add<ColumnPool>("ColumnPool", gc.transform).columnPrefab = column;   // under GameControl, which broadcasts OnGameRestart to its children

            // two ground pieces that leapfrog as they scroll
            for (int i = 0; i < 2; i++)
            {
                var ground = Kit.Go("Ground" + i, null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(RepeatingBackground), typeof(ScrollingObject), typeof(GroundDieSound));
                ground.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                ground.GetComponent<BoxCollider2D>().size = new Vector2(20f, 1f);
                ground.transform.position = new Vector3(20f * i, -4.5f);
            }
            Kit.Add<SoundManager>("SoundManager").gameObject.AddComponent<AudioSource>();
        }
    }
}
