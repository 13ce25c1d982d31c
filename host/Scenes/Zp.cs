// Scene "Zp" (ZpGameManager, 找朋友): tap the egg of the animal in the middle; each right egg is a level, and after 60 s
// the game-over panel shows the levels cleared.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Zp
    {
        public const string Name = "Zp";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // the manager, its UI, timer and sound sit on one object, as ZpGameManager looks them up
            var go = Kit.Go("GameManager", canvas, typeof(ZpGameManager), typeof(ZpUIManager), typeof(ZpTimer), typeof(ZpAudioManager));
            var gm = go.GetComponent<ZpGameManager>();
            var ui = go.GetComponent<ZpUIManager>();
            ui.startPanel = Kit.Panel("StartPanel", canvas);
            ui.titleText = Kit.Add<Text>("TitleText", ui.startPanel.transform);
            ui.startButton = Kit.Button("StartButton", ui.startPanel.transform, "开始");
            // the game panel is a see-through HUD over the eggs
            ui.gamePanel = Kit.Panel("GamePanel", canvas);
            ui.gamePanel.GetComponent<Image>().raycastTarget = false;
            ui.levelText = Kit.Add<Text>("LevelText", ui.gamePanel.transform);
            ui.timeText = Kit.Add<Text>("TimeText", ui.gamePanel.transform);
            ui.errorMessagePanel = Kit.Panel("ErrorMessagePanel", ui.gamePanel.transform);
            ui.errorMessagePanel.GetComponent<Image>().raycastTarget = false;
            ui.errorText = Kit.Add<Text>("ErrorText", ui.errorMessagePanel.transform);
            ui.gameOverPanel = Kit.Panel("GameOverPanel", canvas);
            ui.finalScoreText = Kit.Add<Text>("FinalScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("RestartButton", ui.gameOverPanel.transform, "再玩一次");
            ui.quitButton = Kit.Button("QuitButton", ui.gameOverPanel.transform, "退出");

            // six animals, their six eggs and the pink decoy egg (index 6)
            gm.animalSprites = new Sprite[6];
            gm.eggSprites = new Sprite[7];
            for (int i = 0; i < 7; i++)
            {
                if (i < 6) gm.animalSprites[i] = Sprite.Blank("animal" + i);
                gm.eggSprites[i] = Sprite.Blank(i < 6 ? "egg" + i : "egg_pink");
            }
            gm.animalDisplay = Kit.Go("Animal", null, typeof(SpriteRenderer), typeof(ZpAnimal));
            gm.animalDisplay.transform.position = new Vector3(0, 1.5f);
            // four eggs in a row, 2.2 apart, each with a collider 1.6 across
            gm.eggPositions = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                var egg = gm.eggPositions[i] = Kit.Go("Egg" + i, null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(ZpEgg));
                egg.GetComponent<CircleCollider2D>().radius = 0.8f;
                egg.transform.position = new Vector3(-3.3f + 2.2f * i, -2.5f);
            }
            Kit.Add<ZpSceneCleanup>("SceneCleanup");
        }
    }
}
