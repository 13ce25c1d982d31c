// Scene "dzk" (dzk*): breakout. A paddle at the bottom (mouse held, or the arrows), the ball resting on it until the
// start, walls tagged "qiang", two rows of five bricks above; the ball bounces with a bounciness of 1.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Dzk
    {
        public const string Name = "dzk";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<dzkGameManager_script>("GameManager");
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.btnStart = Kit.Button("btnStart", gm.startPanel.transform, "开始游戏");
            var score = Kit.Add<Text>("txtScore", canvas);
            // Six zeros are the score label's text before any score is shown.
            score.text = "000000";
            ((RectTransform)score.transform).anchoredPosition = new Vector2(0, 500);
            gm.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            gm.txtResult = Kit.Add<Text>("txtResult", gm.gameOverPanel.transform);
            gm.btnRestart = Kit.Button("btnRestart", gm.gameOverPanel.transform, "重新开始");

            // The paddle is a world object at y = -4 with a 2 x 0.3 box, so its top face is at y =
            // -3.85; it is tagged "Player".
            var paddle = Kit.Go("dzkPaddle", null, typeof(SpriteRenderer), typeof(BoxCollider2D));
            paddle.tag = "Player";
            paddle.transform.position = new Vector3(0, -4f);
            paddle.GetComponent<BoxCollider2D>().size = new Vector2(2f, 0.3f);
            gm.paddle = paddle.transform;

            // the ball rides on the paddle until it is launched
            var ball = Kit.Go("Ball", paddle.transform, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(AudioSource), typeof(dzkBall_script));
            // The ball's offset is local to the paddle: 0.15 half-height plus 0.2 radius is 0.35,
            // so 0.4 leaves a 0.05 gap above the paddle.
            ball.transform.localPosition = new Vector3(0, 0.4f);
            ball.GetComponent<CircleCollider2D>().radius = 0.2f;
            // Zero friction and a bounciness of 1 keep the ball's speed through each bounce.
            ball.GetComponent<CircleCollider2D>().sharedMaterial = new PhysicsMaterial2D("Bouncy") { friction = 0f, bounciness = 1f };
            // Kinematic with gravity at 0, the ball stays put on the paddle; the zero gravity also
            // keeps it from falling if the body is later switched to Dynamic.
            ball.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            ball.GetComponent<Rigidbody2D>().gravityScale = 0f;
            gm.ball = ball.GetComponent<dzkBall_script>();
            // The score label is handed to the ball, not the manager.
            gm.ball.txtScore = score;

            // The side walls' inner faces are at x = ±8.4 and they run from y = -6 to 6; the top
            // wall's lower face is at y = 5.0 and its 18 width covers both side walls. There is no
            // bottom wall.
            foreach (var (name, pos, size) in new[] { ("WallLeft", new Vector2(-8.6f, 0), new Vector2(0.4f, 12f)),
                ("WallRight", new Vector2(8.6f, 0), new Vector2(0.4f, 12f)), ("WallTop", new Vector2(0, 5.2f), new Vector2(18f, 0.4f)) })
            {
                var wall = Kit.Go(name, null, typeof(BoxCollider2D));
                // All three walls share the tag "qiang".
                wall.tag = "qiang";
                wall.transform.position = pos;
                wall.GetComponent<BoxCollider2D>().size = size;
            }
            for (int row = 0; row < 2; row++)
                for (int col = 0; col < 5; col++)
                {
                    var brick = Kit.Go($"Brick{row}{col}", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(dzkBrick_script));
                    brick.tag = "Brick";
                    // Columns 0 to 4 give x = -4, -2, 0, 2, 4 and rows 0 and 1 give y = 2 and 2.7.
                    // A 1.8 x 0.5 brick leaves a 0.2 gap both across and up.
                    brick.transform.position = new Vector3(-4f + 2f * col, 2f + 0.7f * row);
                    brick.GetComponent<BoxCollider2D>().size = new Vector2(1.8f, 0.5f);
                }
        }
    }
}
