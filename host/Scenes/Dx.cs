// Scene "Dx" (Dx*): a 6x6 board of animal pairs; two identical animals tapped in a row vanish, a cleared board wins.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Dx
    {
        public const string Name = "Dx";

        /// <summary>
        /// Each manager receives its references by direct assignment here, so removing one of these
        /// lines leaves that field unset on the manager.
        /// </summary>
        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<DxUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            ((RectTransform)ui.levelText.transform).anchoredPosition = new Vector2(0, 520);
            var restart = Kit.Button("restartButton", ui.gamePanel.transform, "重新挑战");
            // Restart and back are wired straight to the UI manager's handlers instead of being
            // stored in fields, so these listeners are their only link to it.
            restart.onClick.AddListener(ui.OnRestartButtonClicked);
            ((RectTransform)restart.transform).anchoredPosition = new Vector2(850, 480);
            var back = Kit.Button("backButton", ui.gamePanel.transform, "返回主页");
            back.onClick.AddListener(ui.OnBackToMenuButtonClicked);
            ((RectTransform)back.transform).anchoredPosition = new Vector2(-850, 480);
            ui.victoryPanel = Kit.Panel("victoryPanel", canvas);
            Kit.Add<Text>("victoryText", ui.victoryPanel.transform).text = "恭喜过关！";

            // the board: a centred area a little smaller than the screen, the tiles laid out inside it
            var gm = Kit.Add<DxGameManager>("GameManager");
            var area = (RectTransform)Kit.Go("gameArea", ui.gamePanel.transform).transform;
            area.sizeDelta = new Vector2(1800, 1040);
            gm.gameArea = area;
            // gameArea and animalParent are the same rect, so tiles parented to animalParent land
            // inside the 1800 x 1040 area.
            gm.animalParent = area;
            gm.animalPrefab = Kit.Prefab("Animal", typeof(RectTransform), typeof(Image), typeof(DxAnimal));
            // The loop bound of 6 must match the array length; the sprites are named animal0 to
            // animal5.
            gm.animalSprites = new Sprite[6];
            for (int i = 0; i < 6; i++) gm.animalSprites[i] = Sprite.Blank("animal" + i);
            Kit.Add<DxAudioManager>("AudioManager");
        }
    }
}
