// Scene "Llk" (Llk*): pair matching. The card container lays its cards out as a grid layout would (the stand-in has no
// layout engine): card i of a level at screen (960 + 160 (i % 6 - 2.5), 860 - 160 (i / 6)).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Llk
    {
        public const string Name = "Llk";

        /// <summary>Places the container's cards in rows of six by their order in it, as the scene's grid layout does.</summary>
        public class CardGrid : MonoBehaviour
        {
            void LateUpdate()
            {
                for (int i = 0; i < transform.childCount; i++)
                    ((RectTransform)transform.GetChild(i)).anchoredPosition = new Vector2(160 * (i % 6 - 2.5f), 320 - 160 * (i / 6));
            }
        }

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<LlkUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.levelWinPanel = Kit.Panel("levelWinPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.timerText = Kit.Add<Text>("timerText", ui.gamePanel.transform);
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            ui.cardContainer = Kit.Add<CardGrid>("cardContainer", ui.gamePanel.transform).transform;
            ui.gameOverText = Kit.Add<Text>("gameOverText", ui.gameOverPanel.transform);
            ui.retryButton = Kit.Button("retryButton", ui.gameOverPanel.transform, "再来一局");
            ((RectTransform)ui.retryButton.transform).anchoredPosition = new Vector2(0, -300);

            var gm = Kit.Add<LlkGameManager>("GameManager");
            gm.uiManager = ui;
            var card = Kit.Prefab("AnimalCard", typeof(RectTransform), typeof(Image), typeof(Button), typeof(LlkAnimalCard));
            ((RectTransform)card.transform).sizeDelta = new Vector2(140, 140);
            gm.animalCardPrefab = card;
            gm.animalSprites = new[] { "cat", "dog", "rabbit", "panda", "monkey", "tiger" }.Select(Sprite.Blank).ToArray();
        }
    }
}
