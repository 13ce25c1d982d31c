// Scene "tmbis": three red/blue horses; the lasso thrown at the one whose images lie widest apart wins the level.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the tmbis scene: start, game and win panels, a horse prefab the manager fills the
    /// horse area with, and the lasso with its rope.
    /// </summary>
    public static class Tmbis
    {
        public const string Name = "tmbis";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The game manager is a child of the canvas; its panels, buttons and texts are handed
            // to it by field name.
            var gm = Kit.Add<tmbisGameManager>("GameManager", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            var win = Kit.Panel("winPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "gamePanel", game);
            Kit.Set(gm, "winPanel", win);
            Kit.Set(gm, "startButton", Kit.Button("startButton", start.transform, "开始游戏"));
            Kit.Add<Text>("Text", win.transform).text = "套中了!";
            var next = Kit.Button("continueButton", win.transform, "继续");
            ((RectTransform)next.transform).anchoredPosition = new Vector2(0, -200);
            // The continue button sits 200 units below the win text's centre, so the two do not
            // overlap.
            Kit.Set(gm, "continueButton", next);
            var level = Kit.Add<TextMeshProUGUI>("levelText", game.transform);
            ((RectTransform)level.transform).anchoredPosition = new Vector2(0, 480);
            Kit.Set(gm, "levelText", level);

            var area = (RectTransform)Kit.Go("horseArea", game.transform).transform;
            // The horse area is a 1600 x 600 rectangle; nothing is placed in it here.
            area.sizeDelta = new Vector2(1600, 600);
            Kit.Set(gm, "horseArea", area);
            // a horse: a button over a red image and a blue one that the game shifts sideways
            var horse = Kit.Prefab("Horse", typeof(RectTransform), typeof(Image), typeof(Button), typeof(tmbisHorse));
            var h = horse.GetComponent<tmbisHorse>();
            Kit.Set(h, "clickButton", horse.GetComponent<Button>());
            Kit.Set(h, "redHorseImage", Kit.Go("RedHorse", horse.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Kit.Set(h, "blueHorseImage", Kit.Go("BlueHorse", horse.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            // Every child Image other than the root's own stops catching raycasts, so a click
            // anywhere on the red or blue image reaches the root's Image and its Button.
            foreach (var img in horse.GetComponentsInChildren<Image>(true)) if (img.gameObject != horse) img.raycastTarget = false;
            Kit.Set(gm, "horsePrefab", horse);

            var spawn = (RectTransform)Kit.Go("LassoSpawn", game.transform).transform;
            // The lasso starts from a point 400 units below the game panel's centre.
            spawn.anchoredPosition = new Vector2(0, -400);
            var lasso = Kit.Go("Lasso", game.transform, typeof(Image), typeof(tmbisLasso)).GetComponent<tmbisLasso>();
            lasso.GetComponent<Image>().raycastTarget = false;
            Kit.Set(lasso, "lassoImage", lasso.GetComponent<Image>());
            // The rope is a sibling of the lasso under the game panel, not its child, and it
            // passes clicks through as the lasso does.
            var rope = Kit.Add<Image>("Rope", game.transform);
            rope.raycastTarget = false;
            Kit.Set(lasso, "ropeRectTransform", rope.rectTransform);
            Kit.Set(lasso, "spawnPointRectTransform", spawn);
            Kit.Set(gm, "lasso", lasso);
            var audio = Kit.Add<tmbisAudioManager>("AudioManager");
            Kit.Set(gm, "audioManager", audio);
            // Scene clean-up is added on its own and given no references here.
            Kit.Add<tmbisSceneCleanup>("SceneCleanup");
        }
    }
}
