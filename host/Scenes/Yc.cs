// Scene "Yc" (YcGameManager, YcUIManager): pick an eye, start; red/blue circles drift in and grow, UFOs of the eye's colour
// rise from the centre, and the background shakes now and then.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the Yc scene. Fields are set with Kit.Set by name.
    /// </summary>
    public static class Yc
    {
        public const string Name = "Yc";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The UI manager is placed on a new object under the canvas.
            var ui = Kit.Add<YcUIManager>("UIManager", canvas);
            var select = Kit.Panel("selectPanel", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            Kit.Set(ui, "selectPanel", select);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "leftEyeButton", Kit.Button("leftEyeButton", select.transform, "左眼自由射击"));
            Kit.Set(ui, "rightEyeButton", Kit.Button("rightEyeButton", select.transform, "右眼自由射击"));
            Kit.Set(ui, "startGameButton", Kit.Button("startGameButton", start.transform, "开始游戏"));

            // Background is created before GameArea under the game panel, and UGUI draws later
            // siblings on top, so the play area renders above the shaking background.
            var background = Kit.Go("Background", game.transform, typeof(Image), typeof(YcBackgroundShaker)).GetComponent<YcBackgroundShaker>();
            var area = Kit.Go("GameArea", game.transform).transform;
            // The game manager also lives under the canvas and is given to the UI manager.
            var gm = Kit.Add<YcGameManager>("GameManager", canvas);
            Kit.Set(ui, "gameManager", gm);
            Kit.Set(gm, "gameArea", area);
            Kit.Set(gm, "backgroundShaker", background);

            // The circle prefab has two child images tinted red and blue through Image.color.
            var circle = Kit.Prefab("Circle", typeof(RectTransform), typeof(Image), typeof(YcCircleController));
            foreach (var (dot, colour) in new[] { ("RedDot", Color.red), ("BlueDot", Color.blue) })
                Kit.Go(dot, circle.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().color = colour;
            Kit.Set(gm, "circlePrefab", circle);
            // Both UFO prefabs are built the same way by Ufo and differ only in name and colour.
            Kit.Set(gm, "blueUFOPrefab", Ufo("BlueUFO", Color.blue));
            Kit.Set(gm, "redUFOPrefab", Ufo("RedUFO", Color.red));
            // The scene exit manager is added with no references set.
            Kit.Add<YcSceneExitManager>("SceneExitManager");
        }

        /// <summary>
        /// Builds a UI prefab with an Image and a YcUFOController and tints the Image with the
        /// given colour.
        /// </summary>
        static GameObject Ufo(string name, Color colour)
        {
            var ufo = Kit.Prefab(name, typeof(RectTransform), typeof(Image), typeof(YcUFOController));
            ufo.GetComponent<Image>().color = colour;
            return ufo;
        }
    }
}
