// Scene "Mo" (Mo*): whack-a-mole. 15 holes in rows of 3, 5 and 7; moles (some special) peep out 0.5 above a hole and a
// click on one scores.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Mo
    {
        public const string Name = "Mo";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<MoUIManager>("UIManager", canvas);
            var startPanel = Kit.Panel("startPanel", canvas);
            Kit.Set(ui, "startPanel", startPanel);
            Kit.Set(ui, "startButton", Kit.Button("startButton", startPanel.transform, "开始游戏"));
            var gamePanel = Kit.Panel("gamePanel", canvas);
            gamePanel.GetComponent<Image>().raycastTarget = false;   // the moles behind it take the clicks
            Kit.Set(ui, "gamePanel", gamePanel);
            Kit.Set(ui, "scoreText", Kit.Add<Text>("scoreText", gamePanel.transform));

            var gm = Kit.Add<MoGameManager>("GameManager");
            Kit.Set(gm, "moleHolePrefab", Kit.Prefab("MoleHole", typeof(SpriteRenderer)));
            Kit.Set(gm, "molePrefab", Mole("Mole"));
            Kit.Set(gm, "specialMolePrefab", Mole("SpecialMole"));
        }

        static GameObject Mole(string name)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(MoMole));
            go.GetComponent<CircleCollider2D>().radius = 0.5f;
            return go;
        }
    }
}
