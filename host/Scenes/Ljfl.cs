// Scene "ljfl" (ljflGameManager, 垃圾分类): drag each item into its bin of four; when all are sorted the success image
// shows, and a click on it starts a new round.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ljfl
    {
        public const string Name = "ljfl";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<ljflUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("StartPanel", canvas);
            ui.startGameButton = Kit.Button("StartGameButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("GamePanel", canvas);

            var gm = Kit.Add<ljflGameManager>("GameManager");
            // the items fall in a 1400 x 300 strip above the bins
            var area = (RectTransform)Kit.Go("TrashSpawnArea", ui.gamePanel.transform).transform;
            area.anchoredPosition = new Vector2(0, 200);
            area.sizeDelta = new Vector2(1400, 300);
            gm.trashSpawnArea = area;
            gm.trashItemPrefab = Kit.Prefab("TrashItem", typeof(RectTransform), typeof(Image), typeof(ljflTrashItem));
            gm.kitchenWasteSprites = new[] { Sprite.Blank("果皮"), Sprite.Blank("剩饭") };
            gm.recyclableSprites = new[] { Sprite.Blank("报纸"), Sprite.Blank("塑料瓶") };
            gm.harmfulSprites = new[] { Sprite.Blank("电池"), Sprite.Blank("过期药品") };
            gm.otherWasteSprites = new[] { Sprite.Blank("纸巾"), Sprite.Blank("烟头") };
            // four bins, 300 x 200, centred at x 360, 760, 1160, 1560 and y 150 on the screen
            var types = new[] { TrashType.KitchenWaste, TrashType.Recyclable, TrashType.Harmful, TrashType.Other };
            for (int i = 0; i < 4; i++)
            {
                var bin = Kit.Go(types[i] + "Bin", ui.gamePanel.transform, typeof(Image), typeof(ljflTrashBin)).GetComponent<ljflTrashBin>();
                bin.binType = types[i];
                bin.binImage = bin.GetComponent<Image>();
                var rt = (RectTransform)bin.transform;
                rt.anchoredPosition = new Vector2(360 + 400 * i - 960, 150 - 540);
                rt.sizeDelta = new Vector2(300, 200);
            }
            // the success picture over the game; its click (an Inspector binding) starts the next round
            gm.successImage = Kit.Go("SuccessImage", canvas, typeof(Image), typeof(Button));
            Kit.Add<Text>("Text", gm.successImage.transform).text = "分类成功！";
            gm.successImage.GetComponent<Button>().onClick.AddListener(gm.OnSuccessImageClicked);
            gm.successImage.SetActive(false);

            Kit.Add<ljflSoundManager>("SoundManager");
            Kit.Add<ljflSceneCleanup>("SceneCleanup");
        }
    }
}
