// Scene "Ftf" (FtfGameManager): find the target flags among look-alikes before the level's time runs out.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Build wires the scene: a canvas holding the UI manager and its target flag image, the flag
    /// generator with its container, prefab and sprites, and the game manager with its texts and
    /// game-over panel.
    /// </summary>
    public static class Ftf
    {
        public const string Name = "Ftf";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<FtfUIManager>("UIManager", canvas);
            ui.targetFlagImage = Kit.Add<Image>("targetFlagImage", canvas);

            var generator = Kit.Add<FtfFlagGenerator>("FlagGenerator", canvas);
            generator.flagsContainer = Kit.Go("FlagsContainer", canvas).transform;
            generator.flagPrefab = Kit.Prefab("Flag", typeof(RectTransform), typeof(Image), typeof(FtfFlag));
            // twelve flags, so that the generator's similar pairs (up to index 11) all exist
            generator.flagSprites = Enumerable.Range(0, 12).Select(i => Sprite.Blank("Flag" + i)).ToList();

            var gm = Kit.Add<FtfGameManager>("GameManager", canvas);
            gm.flagGenerator = generator;
            // Kit.Set is given each field's name, and each Text is named after the field it fills.
            foreach (var text in new[] { "levelText", "remainingText", "timeText", "messageText" })
                Kit.Set(gm, text, Kit.Add<Text>(text, canvas));
            gm.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            gm.restartButton = Kit.Button("restartButton", gm.gameOverPanel.transform, "重新开始");
            // The panel is hidden only after its restart button is built under it, so the scene
            // opens with both out of sight.
            gm.gameOverPanel.SetActive(false);

            Kit.Add<FtfAudioManager>("AudioManager");
        }
    }
}
