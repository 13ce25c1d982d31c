// Scene "MainScene": the app's first scene. The login canvas (TrLoginUIController), the main canvas (TrMainUIController:
// top bar, personal and service panels, the training selection and the seven training panels with a TrGameButton for
// each game scene), and the platform's managers.
using System.Linq;
using TrProject.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class MainScene
    {
        public const string Name = "MainScene";
        /// <summary>
        /// This order is the order of the seven training panels, the selection buttons, the panel
        /// controllers and the indices used to place game buttons. Reordering it moves games to
        /// other panels.
        /// </summary>
        static readonly string[] panelKeys = { "jingxiciji", "tuoyizhi", "tongshishi", "litishi", "rongheshi", "tiaojie", "naoshijue" };

        public static void Build()
        {
            Kit.MainCamera();

            var login = Kit.Canvas("LoginCanvas");
            var loginUi = login.gameObject.AddComponent<TrLoginUIController>();
            var toggle = Kit.Go("agreementToggle", login.transform, typeof(Toggle)).GetComponent<Toggle>();
            // The inner call makes Background under the toggle; the outer call makes Checkmark
            // under Background.
            Kit.Go("Checkmark", Kit.Go("Background", toggle.transform, typeof(Image)).transform, typeof(Image));
            Kit.Set(loginUi, "agreementToggle", toggle);
            foreach (var panel in new[] { "servicePanel", "agreementPanel", "privacyPanel" })
            {
                var p = Kit.Panel(panel, login.transform);
                Kit.Set(loginUi, panel, p);
                // All three login panels start hidden.
                p.SetActive(false);
            }

            var main = Kit.Canvas("MainCanvas");
            var mainUi = main.gameObject.AddComponent<TrMainUIController>();
            var personal = Kit.Panel("personalPanel", main.transform);
            Kit.Set(mainUi, "personalPanel", personal);
            // Each of the eleven texts uses the same string as its object name and as the
            // controller member it fills.
            foreach (var text in new[] { "usernameText", "phoneText", "authTimeText", "remainingDaysText", "todayTrainingText", "dailyTargetText",
                "monthlyTrainingDaysText", "consecutiveDaysText", "totalTrainingTimeText", "avgDailyTimeText", "cardTypeText" })
                Kit.Set(mainUi, text, Kit.Add<Text>(text, personal.transform));
            Kit.Set(mainUi, "trainingProgressSlider", Kit.Add<Slider>("trainingProgressSlider", personal.transform));
            Kit.Set(mainUi, "recordContent", Kit.Go("RecordContent", personal.transform).transform);
            Kit.Set(mainUi, "refreshButton", Kit.Button("refreshButton", personal.transform, "刷新"));
            Kit.Set(mainUi, "personalExitButton", Kit.Button("personalExitButton", personal.transform, "返回"));
            var service = Kit.Panel("servicePanel", main.transform);
            Kit.Set(mainUi, "servicePanel", service);
            Kit.Set(mainUi, "serviceExitButton", Kit.Button("serviceExitButton", service.transform, "返回"));
            var record = Kit.Prefab("TrTrainingRecordItem", typeof(RectTransform), typeof(TrTrainingRecordItem));
            Kit.Set(mainUi, "recordItemPrefab", record);
            // The record prefab is also registered under "Prefabs/TrTrainingRecordItem", so a
            // lookup by that path returns the same object the recordItemPrefab field holds.
            Resources.Registered["Prefabs/TrTrainingRecordItem"] = record;

            // the selection panel and the seven training panels, in the same order
            var panels = panelKeys.Select(k => Kit.Panel(PanelKeyMapping.GetPanelName(k), main.transform)).ToArray();
            var selection = Kit.Panel("trainingSelectionPanel", main.transform);
            var selector = selection.AddComponent<TrTrainingSelectionController>();
            // The selector and mainUi get the same panels array instance, in panelKeys order.
            Kit.Set(selector, "trainingPanels", panels);
            // There is one button per key, named key + "Button" and labelled with its training
            // type. Button i stands for panel i.
            Kit.Set(selector, "trainingButtons", panelKeys.Select(k => Kit.Button(k + "Button", selection.transform, PanelKeyMapping.GetTrainingType(k))).ToArray());
            Kit.Set(mainUi, "trainingPanels", panels);
            Kit.Set(mainUi, "trainingSelectionPanel", selection);
            // each game scene's icon on a panel: a container holding its TrGameButton (the panel follows from the scene name)
            foreach (var game in SceneList.Names.Where(n => n != Name))
            {
                // The panel is chosen from the sum of the name's char codes modulo 7. For "Ma", 77
                // + 97 = 174, and 174 % 7 = 6, so it goes on the last panel, naoshijue. The same
                // name always lands on the same panel; a renamed scene may move.
                int p = game.Sum(ch => ch) % panels.Length;
                // The icon container is a child of the panel and holds the game's button.
                var icon = Kit.Go(game + "Icon", panels[p].transform);
                var button = Kit.Button(game + "Button", icon.transform, game).gameObject.AddComponent<TrGameButton>();
                // sceneName and projectName both take the scene name. trainingType follows the key
                // of the panel the game landed on.
                Kit.Set(button, "sceneName", game);
                Kit.Set(button, "trainingType", PanelKeyMapping.GetTrainingType(panelKeys[p]));
                Kit.Set(button, "projectName", game);
                // Only the Bf scene's button gets skipPanelTimeCheck set to true.
                if (game == Bf.Name) Kit.Set(button, "skipPanelTimeCheck", true);
            }
            // Each panel gets its own controller. The panel itself is its game-button container,
            // so the icons made above are inside it.
            for (int i = 0; i < panels.Length; i++)
            {
                var scenes = panels[i].AddComponent<TrPanelSceneController>();
                Kit.Set(scenes, "panelKey", panelKeys[i]);
                Kit.Set(scenes, "gameButtonsContainer", panels[i].transform);
            }
            var masks = main.gameObject.AddComponent<TrPanelMaskController>();
            Kit.Set(masks, "trainingPanels", panels);
            // The mask controller's two prefab members are left empty.
            Kit.LeaveEmpty(masks, "timeExhaustedPrefab", "panelDisabledPrefab");

            var manager = Kit.Add<TrGameManager>("TrGameManager");
            // TrGameManager gets both canvas GameObjects, the login canvas and the main canvas.
            Kit.Set(manager, "loginPanel", login.gameObject);
            Kit.Set(manager, "mainScene", main.gameObject);
            Kit.Add<TrTrainingManager>("TrTrainingManager");
            Kit.Add<TrPanelTrainingManager>("TrPanelTrainingManager");
            var growth = Kit.Add<TrGrowthManager>("TrGrowthManager");
            Kit.Set(growth, "levelText", Kit.Add<Text>("LevelText", main.transform));
            Kit.Set(growth, "expSlider", Kit.Add<Slider>("ExpSlider", main.transform));
            Kit.Set(growth, "tipsText", Kit.Add<Text>("TipsText", main.transform));
            Kit.Set(growth, "characterImage", Kit.Add<Image>("CharacterImage", main.transform));
            // Enumerable.Range(1, 10) yields 1 to 10, so there are ten sprites, "Level1" to
            // "Level10".
            Kit.Set(growth, "characterSprites", Enumerable.Range(1, 10).Select(level => Sprite.Blank("Level" + level)).ToArray());
            Kit.Add<TrProject.Managers.TrUpdateManager>("TrUpdateManager");
            // the update UI on a canvas of its own, active from the start, so that a check made while the login shows is seen
            var updateCanvas = Kit.Canvas("UpdateCanvas");
            var update = Kit.Add<TrProject.UI.TrUpdateUIController>("TrUpdateUIController", updateCanvas.transform);
            var updatePanel = Kit.Panel("updatePanel", updateCanvas.transform);
            Kit.Set(update, "updatePanel", updatePanel);
            foreach (var text in new[] { "versionText", "updateContentText", "fileSizeText", "progressText", "speedText" })
                Kit.Set(update, text, Kit.Add<Text>(text, updatePanel.transform));
            Kit.Set(update, "closeButton", Kit.Button("updateCloseButton", updatePanel.transform, "关闭"));
            var download = Kit.Button("downloadButton", updatePanel.transform, "下载");
            // The download click is bound here in code. The controller's downloadButton member
            // gets the GameObject, not the Button.
            download.onClick.AddListener(update.OpenDownloadPage);
            Kit.Set(update, "downloadButton", download.gameObject);
            var guide = Kit.Add<TrNewUserGuidePanel>("TrNewUserGuidePanel", main.transform);
            // The guide's close and save buttons sit directly on the main canvas, outside
            // guidePanel.
            Kit.Set(guide, "closeButton", Kit.Button("guideCloseButton", main.transform, "关闭"));
            Kit.Set(guide, "saveButton", Kit.Button("guideSaveButton", main.transform, "保存"));
            var guidePanel = Kit.Panel("guidePanel", main.transform);
            Kit.Set(guide, "guidePanel", guidePanel);
            var guideImage = Kit.Add<Image>("guideImage", guidePanel.transform);
            guideImage.sprite = Sprite.Blank("NewUserGuide");
            Kit.Set(guide, "guideImage", guideImage);
            // The tooltip object has a CanvasGroup and a child TooltipText.
            var tooltip = Kit.Go("TrTooltipController", main.transform, typeof(CanvasGroup), typeof(TrTooltipController));
            Kit.Add<Text>("TooltipText", tooltip.transform);
        }
    }
}
