// Scene "Fo" (FoGameManager): a football shot to the left at a goal, past an obstacle that moves up and down in front of it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fo
    {
        public const string Name = "Fo";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<FoGameManager>("GameManager");
            gm.shootButton = Kit.Button("shootButton", canvas, "射门");
            ((RectTransform)gm.shootButton.transform).anchoredPosition = new Vector2(700, -400);
            gm.scoreText = Kit.Add<Text>("scoreText", canvas);
            gm.resultText = Kit.Add<Text>("resultText", canvas);

            var ball = Kit.Go("Ball", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(FoBall));
            ball.GetComponent<CircleCollider2D>().radius = 0.3f;
            // The ball starts at x = 6, 9 units from the obstacle at x = -3 and 13 from the goal
            // at x = -7.
            ball.transform.position = new Vector3(6f, 0f);
            gm.ball = ball.GetComponent<FoBall>();
            // Only the obstacle's transform is stored; the goal is not referenced anywhere after
            // it is made.
            gm.obstacle = Target("Obstacle", "zhangai", -3f, new Vector2(0.6f, 1.5f)).transform;
            Target("Goal", "qiang", -7f, new Vector2(1f, 4f));
        }

        /// <summary>
        /// Target makes a trigger box of the given size at (x, 0) and tags it. Unity throws when a
        /// tag is not defined in the project, so both tags must exist.
        /// </summary>
        static GameObject Target(string name, string tag, float x, Vector2 size)
        {
            var go = Kit.Go(name, null, typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.tag = tag;
            go.transform.position = new Vector3(x, 0f);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            // The goal is 1 x 4, spanning y from -2 to 2; the obstacle is 0.6 x 1.5.
            go.GetComponent<BoxCollider2D>().size = size;
            return go;
        }
    }
}
