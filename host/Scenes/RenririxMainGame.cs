// Scene "renririxMainGame": a turning frog in the middle shoots its tongue at a tap; waves of insects on a circle, a bomb in the last.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class RenririxMainGame
    {
        public const string Name = "renririxMainGame";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<renririxUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startButton = Kit.Button("StartButton", ui.startPanel.transform, "开始游戏");
            // the game panel is a see-through overlay: taps pass it to the frog
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gamePanel.GetComponent<Image>().raycastTarget = false;
            ui.scoreText = Kit.Add<Text>("ScoreText", ui.gamePanel.transform);
            ((RectTransform)ui.scoreText.transform).anchoredPosition = new Vector2(0, 480);

            var gm = Kit.Add<renririxGameManager>("GameManager");
            gm.insectPrefabs = new[] { Bug("Insect") };
            gm.bombPrefab = Bug("Bomb");
            // back to the start panel, whence the start button begins a new game
            var back = Kit.Button("BackButton", ui.gamePanel.transform, "返回");
            ((RectTransform)back.transform).anchoredPosition = new Vector2(-860, 480);
            back.onClick.AddListener(gm.BackToMain);

            var frog = Kit.Go("Frog", null, typeof(SpriteRenderer), typeof(renririxFrog)).GetComponent<renririxFrog>();
            // the tongue's collider is an edge along its length, so it turns with the frog (the stand-in's boxes don't turn)
            var tongue = Kit.Prefab("Tongue", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(EdgeCollider2D), typeof(renririxTongue));
            tongue.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var edge = tongue.GetComponent<EdgeCollider2D>();
            edge.isTrigger = true;
            edge.points = new[] { new Vector2(0f, -0.5f), new Vector2(0f, 0.5f) };
            frog.tonguePrefab = tongue;
            Kit.Add<renririxAudioManager>("AudioManager").gameObject.AddComponent<AudioSource>();
        }

        static GameObject Bug(string name)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(renririxInsect));
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            return go;
        }
    }
}
