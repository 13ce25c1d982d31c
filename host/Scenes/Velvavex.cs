// Scene "velvavex" (velvavexUIManager, velvavexGameManager): an E-chart acuity staircase (2 of 3 right passes a level), then
// Gabor vernier training: pick the misaligned pair of three; the accuracy is shown.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the velvavex scene: the menu, vision-test, difficulty and training panels on one
    /// canvas, the managers, three Gabor pairs, and an audio feedback object.
    /// </summary>
    public static class Velvavex
    {
        public const string Name = "velvavex";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<velvavexUIManager>("UIManager", canvas);
            // Chained assignment: menu is the same panel as ui.mainMenuPanel, and its title text
            // is wired and filled in one line.
            var menu = ui.mainMenuPanel = Kit.Panel("mainMenuPanel", canvas);
            (ui.titleText = Kit.Add<TextMeshProUGUI>("titleText", menu.transform)).text = "视力测试与Gabor训练";
            ui.startTestButton = Kit.Button("startTestButton", menu.transform, "开始测试");

            var test = (ui.visionTestPanel = Kit.Panel("visionTestPanel", canvas)).transform;
            // The E optotype is shown through a RawImage, with four direction buttons for the
            // answer.
            ui.eOptotypeImage = Kit.Add<RawImage>("eOptotypeImage", test);
            ui.upButton = Kit.Button("upButton", test, "上");
            ui.downButton = Kit.Button("downButton", test, "下");
            ui.leftButton = Kit.Button("leftButton", test, "左");
            ui.rightButton = Kit.Button("rightButton", test, "右");
            ui.visionLevelText = Kit.Add<TextMeshProUGUI>("visionLevelText", test);
            ui.questionCountText = Kit.Add<TextMeshProUGUI>("questionCountText", test);
            ui.feedbackText = Kit.Add<TextMeshProUGUI>("feedbackText", test);

            // The difficulty panel shows the test result next to three level buttons.
            var select = (ui.difficultySelectionPanel = Kit.Panel("difficultySelectionPanel", canvas)).transform;
            ui.testResultText = Kit.Add<TextMeshProUGUI>("testResultText", select);
            ui.easyButton = Kit.Button("easyButton", select, "低级");
            ui.mediumButton = Kit.Button("mediumButton", select, "中级");
            ui.hardButton = Kit.Button("hardButton", select, "高级");

            var train = (ui.trainingPanel = Kit.Panel("trainingPanel", canvas)).transform;
            ui.difficultyText = Kit.Add<TextMeshProUGUI>("difficultyText", train);
            ui.statsText = Kit.Add<TextMeshProUGUI>("statsText", train);
            ui.trainingFeedbackText = Kit.Add<TextMeshProUGUI>("trainingFeedbackText", train);
            ui.returnToMenuButton = Kit.Button("returnToMenuButton", train, "返回");
            ui.newQuestionButton = Kit.Button("newQuestionButton", train, "换一题");

            var gm = Kit.Add<velvavexGameManager>("GameManager");
            gm.uiManager = ui;
            gm.visionTest = Kit.Add<velvavexVisionTest>("VisionTest");
            gm.trainingLevel = Kit.Add<velvavexTrainingLevel>("TrainingLevel");
            // All three pairs are made on the training panel and handed to the game manager one by
            // one.
            gm.gaborPair0 = Pair(0, train);
            gm.gaborPair1 = Pair(1, train);
            gm.gaborPair2 = Pair(2, train);
            // The audio feedback object is not assigned to anything here.
            Kit.Go("AudioFeedback", null, typeof(AudioSource), typeof(velvavexAudioFeedback));
        }

        // a Gabor pair: two columns of six patches, the whole pair a button; the three stack one above the other
        static velvavexGaborPair Pair(int i, Transform panel)
        {
            var pair = Kit.Go("GaborPair" + i, panel, typeof(Image), typeof(Button), typeof(velvavexGaborPair)).GetComponent<velvavexGaborPair>();
            ((RectTransform)pair.transform).sizeDelta = new Vector2(900f, 250f);
            // y = 300 - 300 i puts pairs 0, 1 and 2 at 300, 0 and -300; each is 250 tall, leaving
            // 50 units between them.
            pair.transform.localPosition = new Vector3(0f, 300f - 300f * i);
            pair.leftColumn = Kit.Go("leftColumn", pair.transform).transform;
            // Both columns start as empty transforms under the pair.
            pair.rightColumn = Kit.Go("rightColumn", pair.transform).transform;
            pair.clickButton = pair.GetComponent<Button>();
            // The button's own Image becomes its target graphic, so button transitions apply to
            // the pair's background.
            pair.clickButton.targetGraphic = pair.GetComponent<Image>();
            return pair;
        }
    }
}
