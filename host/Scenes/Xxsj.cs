// Scene "xxsj": red/blue stars at several depths; tap them nearest first; each level has one more star.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the xxsj scene. Fields are filled with Kit.Set by name.
    /// </summary>
    public static class Xxsj
    {
        public const string Name = "xxsj";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The game manager lives under the canvas rather than at the scene root.
            var gm = Kit.Add<xxsjGameManager>("GameManager", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            var win = Kit.Panel("winPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "gamePanel", game);
            Kit.Set(gm, "winPanel", win);
            Kit.Set(gm, "startButton", Kit.Button("startButton", start.transform, "开始游戏"));
            Kit.Add<Text>("Text", win.transform).text = "排序正确!";
            // The continue button sits 200 units below its anchor on the win panel.
            var next = Kit.Button("continueButton", win.transform, "继续");
            ((RectTransform)next.transform).anchoredPosition = new Vector2(0, -200);
            Kit.Set(gm, "continueButton", next);
            // The level text is a TextMeshPro label 480 units above its anchor on the game panel.
            var level = Kit.Add<TextMeshProUGUI>("levelText", game.transform);
            ((RectTransform)level.transform).anchoredPosition = new Vector2(0, 480);
            Kit.Set(gm, "levelText", level);
            // 重新开始: ButtonRestart loads the scene anew, back to the start panel
            var restart = Kit.Button("restartButton", game.transform, "重新开始");
            ((RectTransform)restart.transform).anchoredPosition = new Vector2(800, 480);
            // ButtonRestart is added to the restart button's own object, and its
            // restartCurrentScene method is wired to onClick in code.
            restart.onClick.AddListener(restart.gameObject.AddComponent<ButtonRestart>().restartCurrentScene);

            // The star area is a 1600 x 800 RectTransform under the game panel and is handed to
            // the manager.
            var area = (RectTransform)Kit.Go("starArea", game.transform).transform;
            area.sizeDelta = new Vector2(1600, 800);
            Kit.Set(gm, "starArea", area);
            // a star: a button over a red image, a blue one that its depth shifts sideways, and a tick once solved
            var star = Kit.Prefab("Star", typeof(RectTransform), typeof(Image), typeof(Button), typeof(xxsjStar));
            var s = star.GetComponent<xxsjStar>();
            Kit.Set(s, "clickButton", star.GetComponent<Button>());
            // The three child images have raycastTarget off, so clicks on them fall through to the
            // root Button instead of stopping at a child.
            foreach (var (field, name) in new[] { ("redStarImage", "RedStar"), ("blueStarImage", "BlueStar"), ("correctSymbolImage", "CorrectSymbol") })
            {
                var img = Kit.Go(name, star.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                img.raycastTarget = false;
                Kit.Set(s, field, img);
            }
            // The manager gets the star as a GameObject prefab, while the star's own fields were
            // filled on its xxsjStar component.
            Kit.Set(gm, "starPrefab", star);
            // The audio manager is created at the root and then passed to the game manager.
            var audio = Kit.Add<xxsjAudioManager>("AudioManager");
            Kit.Set(gm, "audioManager", audio);
            Kit.Add<xxsjSceneCleanup>("SceneCleanup");
        }
    }
}
