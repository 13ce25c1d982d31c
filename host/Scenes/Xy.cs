// Scene "Xy" (XyGameManager): spell English words; pick blue or red letters, tap the shuffled tiles in order, and a
// finished word shows its Chinese meaning before the next one follows.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the Xy scene. Most UI fields are public and assigned directly.
    /// </summary>
    public static class Xy
    {
        public const string Name = "Xy";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<XyUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.blueModeButton = Kit.Button("blueModeButton", ui.startPanel.transform, "蓝色模式");
            ui.redModeButton = Kit.Button("redModeButton", ui.startPanel.transform, "红色模式");
            // Each TextMeshPro label is created under the game panel with the same name as the UI
            // manager field it fills through Kit.Set.
            foreach (var text in new[] { "wordText", "answerText", "messageText", "translationText" })
                Kit.Set(ui, text, Kit.Add<TextMeshProUGUI>(text, ui.gamePanel.transform));
            ui.letterContainer = Kit.Go("LetterContainer", ui.gamePanel.transform).transform;
            ui.backButton = Kit.Button("backButton", ui.gamePanel.transform, "返回");
            // The letter prefab's controller is given the Button and Image found on its own root.
            var letter = Kit.Prefab("LetterButton", typeof(RectTransform), typeof(Image), typeof(Button), typeof(XyLetterController));
            var tile = letter.GetComponent<XyLetterController>();
            tile.letterButton = letter.GetComponent<Button>();
            tile.buttonImage = letter.GetComponent<Image>();
            ui.letterButtonPrefab = letter;
            // The game panel is deactivated at build time, so only the start panel shows at first.
            ui.gamePanel.SetActive(false);

            // XyGameManager and XyWordData share one object, and no references are set on them
            // here.
            Kit.Go("GameManager", null, typeof(XyGameManager), typeof(XyWordData));
            Kit.Add<XyAudioManager>("AudioManager");
        }
    }
}
