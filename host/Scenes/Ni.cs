// Scene "Ni" (Ni*): a disc turning clockwise; a tap sends a cow from its centre up to the rim, where it rides along; a cow
// whose pin head touches another's ends the game.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ni
    {
        public const string Name = "Ni";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<NiGameManager>("GameManager");
            Kit.Set(gm, "scoreText", Kit.Add<Text>("ScoreText", canvas));
            Kit.Set(gm, "comboText", Kit.Add<Text>("ComboText", canvas));
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "startButton", Kit.Button("StartButton", start.transform, "开始游戏"));
            var over = Kit.Panel("GameOverPanel", canvas);
            Kit.Set(gm, "gameOverPanel", over);
            Kit.Add<Text>("Title", over.transform).text = "游戏结束";
            Kit.Set(gm, "finalScoreText", Kit.Add<Text>("FinalScoreText", over.transform));
            Kit.Set(gm, "bestScoreText", Kit.Add<Text>("BestScoreText", over.transform));
            Kit.Set(gm, "restartButton", Kit.Button("RestartButton", over.transform, "重新开始"));

            Kit.Set(gm, "disc", Kit.Go("Disc", null, typeof(SpriteRenderer), typeof(NiDiscController)).GetComponent<NiDiscController>());
            var cow = Kit.Prefab("Cattle", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(NiCattleController));
            cow.tag = "Player";
            cow.GetComponent<SpriteRenderer>().sprite = Sprite.Blank("cattle");
            cow.GetComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
            // the cow's round pin head (见缝插针): two heads that touch, even of two cows on the way, end the game through JfGameManager
            var head = Kit.Go("PinHead", cow.transform, typeof(CircleCollider2D), typeof(PinHead));
            head.tag = "PinHead";
            head.GetComponent<CircleCollider2D>().isTrigger = true;
            head.GetComponent<CircleCollider2D>().radius = 0.3f;
            Kit.Set(gm, "cattlePrefab", cow);
            Kit.Add<JfGameManager>("JfGameManager");
        }
    }
}
