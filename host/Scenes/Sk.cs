// Scene "Sk" (Sk*): red and blue figures that part and merge about the centre, seen through two layer cameras and a
// blend shown full screen; three patterns. The shader is engine art and stays blank.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Sk
    {
        public const string Name = "Sk";

        public static void Build()
        {
            // The main camera is kept so it can be handed to the colour blender.
            var cam = Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The blend image is made first and sized 1920 by 1080. Being an earlier sibling under
            // the canvas, it is drawn beneath the panels added after it.
            var blend = Kit.Add<RawImage>("BlendResultImage", canvas);
            ((RectTransform)blend.transform).sizeDelta = new Vector2(1920, 1080);

            var ui = Kit.Add<SkUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.titleText = Kit.Add<Text>("titleText", ui.startPanel.transform);
            ((RectTransform)ui.titleText.transform).anchoredPosition = new Vector2(0, 200);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "");
            // The game panel is a plain object with a CanvasGroup rather than a panel made by
            // Kit.Panel.
            ui.gamePanel = Kit.Go("gamePanel", canvas, typeof(CanvasGroup));
            var bar = ui.gamePanel.transform;
            // x is increased by 120 before each use, so the four buttons land at -180, -60, 60 and
            // 180.
            int x = -300;
            foreach (var b in new[] { "autoButton", "manualButton", "helpButton", "backButton" })
            {
                var button = Kit.Button(b, bar, "");
                ((RectTransform)button.transform).anchoredPosition = new Vector2(x += 120, -480);
                Kit.Set(ui, b, button);
            }
            ui.speedSlider = Kit.Add<Slider>("speedSlider", bar);
            // The speed slider runs from 0.1 to 5 and starts at 1.
            ui.speedSlider.minValue = 0.1f; ui.speedSlider.maxValue = 5f; ui.speedSlider.value = 1f;
            ((RectTransform)ui.speedSlider.transform).anchoredPosition = new Vector2(0, -400);
            // Each tuple gives a text's name and y position; speedText at -340 sits just above the
            // slider at -400.
            foreach (var (t, y) in new[] { ("speedText", -340), ("modeText", 500), ("statusText", 450), ("patternText", 400) })
            {
                var text = Kit.Add<Text>(t, bar);
                ((RectTransform)text.transform).anchoredPosition = new Vector2(0, y);
                Kit.Set(ui, t, text);
            }
            ui.helpPanel = Kit.Panel("helpPanel", canvas);
            ui.helpText = Kit.Add<Text>("helpText", ui.helpPanel.transform);
            ui.closeHelpButton = Kit.Button("closeHelpButton", ui.helpPanel.transform, "");

            var red = Kit.Go("RedAnimal", null, typeof(SpriteRenderer));
            var blue = Kit.Go("BlueAnimal", null, typeof(SpriteRenderer));
            var blender = Kit.Add<SkSimpleColorBlender>("ColorBlender");
            blender.mainCamera = cam;
            // The red and blue cameras are separate objects from the main camera.
            blender.redCamera = Kit.Add<Camera>("RedCamera");
            blender.blueCamera = Kit.Add<Camera>("BlueCamera");
            blender.blendResultImage = blend;
            blender.redAnimal = red; blender.blueAnimal = blue;
            Kit.LeaveEmpty(blender, "blendMaterial", "redTexture", "blueTexture", "resultTexture");
            var controller = Kit.Add<SkAnimalController>("AnimalController");
            controller.redAnimal = red;
            controller.blueAnimal = blue;
            controller.colorBlender = blender;

            var patterns = Kit.Add<SkAnimalPatternManager>("PatternManager");
            // Item1 is the displayed name and Item2 names the textures; for example, ("斑马",
            // "zebra") gives zebra_red and zebra_blue, each 256 by 256.
            patterns.animalPatterns = new[] { ("斑马", "zebra"), ("豹子", "leopard"), ("长颈鹿", "giraffe") }
                .Select(p => new SkAnimalPatternManager.AnimalPattern { patternName = p.Item1,
                    redTexture = new Texture2D(256, 256) { name = p.Item2 + "_red" }, blueTexture = new Texture2D(256, 256) { name = p.Item2 + "_blue" } }).ToArray();
            // The game manager is given the animal controller built above.
            Kit.Add<SkGameManager>("GameManager").animalController = controller;
            Kit.Add<SkInputController>("InputController");
        }
    }
}
