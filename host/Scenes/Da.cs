// Scene "Da" (Da*): a traffic jam of cars on a grid; a tapped car drives off the board unless another blocks it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Da
    {
        public const string Name = "Da";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Go("GameManager", null, typeof(DaCarGenerator), typeof(DaGameManager)).GetComponent<DaGameManager>();
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.gamePanel = Kit.Panel("gamePanel", canvas);
            gm.levelText = Kit.Add<Text>("levelText", gm.gamePanel.transform);
            gm.timerText = Kit.Add<Text>("timerText", gm.gamePanel.transform);
            gm.winPanel = Kit.Panel("winPanel", canvas);
            gm.winText = Kit.Add<Text>("winText", gm.winPanel.transform);
            gm.failPanel = Kit.Panel("failPanel", canvas);
            Kit.Add<Text>("failText", gm.failPanel.transform).text = "时间到！";
            gm.retryButton = Kit.Button("retryButton", gm.failPanel.transform, "重试");
            gm.carsParent = Kit.Go("Cars").transform;

            var car = Kit.Prefab("Car", typeof(SpriteRenderer), typeof(DaCarController));
            car.GetComponent<DaCarController>().carRenderer = car.GetComponent<SpriteRenderer>();
            car.transform.localScale = new Vector3(0.9f, 0.9f, 1f); // a car is drawn a little inside its cells, so side-by-side neighbours don't touch
            gm.carPrefabs = new[] { car };

            var ui = Kit.Add<DaUIManager>("UIManager", canvas);
            ui.startGameButton = Kit.Button("startGameButton", gm.startPanel.transform, "开始游戏");
            ui.restartButton = Kit.Button("restartButton", gm.gamePanel.transform, "重新开始");
            ((RectTransform)ui.restartButton.transform).anchoredPosition = new Vector2(800, 450);
        }
    }
}
