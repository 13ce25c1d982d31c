// Scene "typt": a red/blue whale jumps one or two platforms onto the one whose depth matches its own; the last one wins.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the typt scene: start and game panels, the jump buttons, the win and fail images, and
    /// the whale and platform prefabs, each made by Pair.
    /// </summary>
    public static class Typt
    {
        public const string Name = "typt";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The game manager is a child of the canvas and gets every reference by field name.
            var gm = Kit.Add<typtGameManager>("GameManager", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "gamePanel", game);
            Kit.Set(gm, "startButton", Kit.Button("startButton", start.transform, "开始游戏"));
            var panel = Kit.Panel("platformPanel", game.transform);
            // The same platform panel is both the manager's platformPanel and the platform
            // manager's platformParent.
            Kit.Set(gm, "platformPanel", panel.transform);
            var level = Kit.Add<TextMeshProUGUI>("levelText", game.transform);
            ((RectTransform)level.transform).anchoredPosition = new Vector2(0, 480);
            Kit.Set(gm, "levelText", level);
            var one = Kit.Button("oneStepButton", game.transform, "跳一步");
            ((RectTransform)one.transform).anchoredPosition = new Vector2(-200, -400);
            Kit.Set(gm, "oneStepButton", one);
            var two = Kit.Button("twoStepButton", game.transform, "跳两步");
            ((RectTransform)two.transform).anchoredPosition = new Vector2(200, -400);
            // The two jump buttons mirror each other at x = -200 and x = 200, both 400 units below
            // the centre.
            Kit.Set(gm, "twoStepButton", two);
            // The win and fail images are plain objects built under the game panel.
            Kit.Set(gm, "winObject", Kit.Go("win", game.transform, typeof(Image)));
            Kit.Set(gm, "failObject", Kit.Go("fail", game.transform, typeof(Image)));

            // the whale and a platform: a red image and a blue one that their depth shifts sideways
            var whale = Pair(Kit.Prefab("Whale", typeof(RectTransform), typeof(typtPlayerController)), "Whale");
            Kit.Set(gm, "playerPrefab", whale);
            // The manager gets both the whale prefab and the controller on that same prefab.
            Kit.Set(gm, "playerController", whale.GetComponent<typtPlayerController>());
            var pm = Kit.Add<typtPlatformManager>("PlatformManager");
            Kit.Set(pm, "platformPrefab", Pair(Kit.Prefab("Platform", typeof(RectTransform), typeof(typtPlatform)), "Platform"));
            Kit.Set(pm, "platformParent", panel.transform);
            Kit.Set(gm, "platformManager", pm);
            var audio = Kit.Add<typtAudioManager>("AudioManager");
            Kit.Set(gm, "audioManager", audio);
            Kit.Add<typtSceneCleanup>("SceneCleanup");
        }

        /// <summary>
        /// Adds a Red and a Blue child image named after the object, both passing clicks through,
        /// and returns the same object so it can be used in an argument.
        /// </summary>
        static GameObject Pair(GameObject go, string name)
        {
            foreach (var color in new[] { "Red", "Blue" })
                Kit.Go(color + name, go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().raycastTarget = false;
            return go;
        }
    }
}
