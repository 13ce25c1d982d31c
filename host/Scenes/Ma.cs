// Scene "Ma" (MaGameManager, MaUIManager): pick the left or right eye, start, and each fired shell scores a point.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ma
    {
        public const string Name = "Ma";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The UI manager goes on the canvas object itself rather than on a child of it.
            var ui = canvas.gameObject.AddComponent<MaUIManager>();
            var panels = new[] { "selectionPanel", "startPanel", "gamePanel" };
            // Each member is named by a string, so these strings must match MaUIManager's member
            // names.
            foreach (var panel in panels) Kit.Set(ui, panel, Kit.Panel(panel, canvas));
            // The middle number indexes panels: 0 is selectionPanel, 1 is startPanel, 2 is
            // gamePanel. For example, fireButton goes under gamePanel. The panels are read back
            // with Kit.Get, so the loop above must run first.
            foreach (var (button, panel, label) in new[] { ("leftEyeButton", 0, "左眼"), ("rightEyeButton", 0, "右眼"), ("startGameButton", 1, "开始游戏"),
                ("exitGameButton", 1, "退出游戏"), ("fireButton", 2, "发射"), ("backToMenuButton", 2, "返回") })
                Kit.Set(ui, button, Kit.Button(button, ((GameObject)Kit.Get(ui, panels[panel])).transform, label));
            Kit.Set(ui, "scoreText", Kit.Add<Text>("scoreText", ((GameObject)Kit.Get(ui, "gamePanel")).transform));
            Kit.Add<MaGameManager>("GameManager");
        }
    }
}
