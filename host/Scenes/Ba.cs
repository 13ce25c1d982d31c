// Scene "Ba" (Ba*): a tower on a foundation; a block swings above its top, the drop button or Space drops it, and the
// camera rises with the tower.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ba
    {
        public const string Name = "Ba";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            var gm = Kit.Add<BaGameManager>("GameManager");
            Kit.Add<BaScoreManager>("ScoreManager");
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<BaUIManager>("UIManager", canvas);
            ui.gameObject.AddComponent<AudioSource>();
            ui.menuPanel = Kit.Panel("MenuPanel", canvas);
            // These fields are assigned directly. The drop button hangs on the canvas itself
            // rather than in the game panel.
            ui.startButton = Kit.Button("StartButton", ui.menuPanel.transform, "开始建造");
            ui.gamePanel = Kit.Panel("GamePanel", canvas);
            ui.currentLevelText = Kit.Add<Text>("CurrentLevelText", ui.gamePanel.transform);
            ui.highestLevelText = Kit.Add<Text>("HighestLevelText", ui.gamePanel.transform);
            ui.dropButton = Kit.Button("DropButton", canvas, "下落");
            ui.gameOverPanel = Kit.Panel("GameOverPanel", canvas);
            ui.finalScoreText = Kit.Add<Text>("FinalScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("RestartButton", ui.gameOverPanel.transform, "再来一次");

            var foundation = Kit.Go("Foundation", null, typeof(SpriteRenderer)).transform;
            // The foundation starts 4 units below the origin, and the tower grows up from there.
            foundation.position = new Vector3(0f, -4f);
            // These fields are named by strings, so a rename in BaGameManager is not caught when
            // compiling.
            Kit.Set(gm, "foundation", foundation);
            Kit.Set(gm, "cameraTransform", cam.transform);
            // The block is a template with its own controller. The manager's field receives the
            // template, not a block in the scene.
            Kit.Set(gm, "blockPrefab", Kit.Prefab("Block", typeof(SpriteRenderer), typeof(BaObjectController)));
        }
    }
}
