// Scene "Fa" (Fa*, tile tray): a tapped free tile goes down to the seven-slot tray, three alike clear, an empty board and
// tray win the level. The level buttons lie as the scene's grid layout puts them: level n at screen
// (960 + 150 ((n - 1) % 10 - 4.5), 840 - 150 ((n - 1) / 10)); a level-1 tile i at (710 + 100 (i % 6), 690 - 100 (i / 6)).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fa
    {
        public const string Name = "Fa";

        /// <summary>Places the container's level buttons in rows of ten by their order in it, as the scene's grid layout does.</summary>
        public class ButtonGrid : MonoBehaviour
        {
            /// <summary>
            /// The layout is redone every frame after Update, so buttons added at any time get
            /// placed. Child 13 gives x = 150 * (3 - 4.5) = -225 and y = 300 - 150 * 1 = 150.
            /// </summary>
            void LateUpdate()
            {
                // Placement follows child order, and i / 10 is integer division, so every ten
                // buttons start a new row 150 units lower.
                for (int i = 0; i < transform.childCount; i++)
                    ((RectTransform)transform.GetChild(i)).anchoredPosition = new Vector2(150 * (i % 10 - 4.5f), 300 - 150 * (i / 10));
            }
        }

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gc = Kit.Add<FaGameController>("GameController");
            var start = Kit.Panel("startPanel", canvas);
            var select = Kit.Panel("levelSelectPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            var win = Kit.Panel("winPanel", canvas);
            var over = Kit.Panel("gameOverPanel", canvas);
            // The first item of each pair must match the controller's field name.
            foreach (var (field, panel) in new[] { ("startPanel", start), ("levelSelectPanel", select), ("gamePanel", game), ("winPanel", win), ("gameOverPanel", over) })
                Kit.Set(gc, field, panel);
            Kit.Set(gc, "startButton", Kit.Button("startButton", start.transform, "开始游戏"));
            // The controller's container is the ButtonGrid's own transform, so level buttons
            // parented there are laid out by it.
            Kit.Set(gc, "levelButtonContainer", Kit.Add<ButtonGrid>("levelButtonContainer", select.transform).transform);
            var button = Kit.Prefab("LevelButton", typeof(RectTransform), typeof(Image), typeof(Button));
            ((RectTransform)button.transform).sizeDelta = new Vector2(120, 120);
            Kit.Go("Text", button.transform, typeof(RectTransform), typeof(Text));
            // With raycasting off on the star, clicks on it reach the button's own Image.
            Kit.Go("StarIcon", button.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>().raycastTarget = false;
            Kit.Set(gc, "levelButtonPrefab", button);

            Kit.Set(gc, "levelText", Kit.Add<Text>("levelText", game.transform));
            Kit.Set(gc, "scoreText", Kit.Add<Text>("scoreText", game.transform));
            var restart = Kit.Button("restartButton", game.transform, "重新开始");
            ((RectTransform)restart.transform).anchoredPosition = new Vector2(800, 450);
            Kit.Set(gc, "restartButton", restart);
            var board = Kit.Go("BlockContainer", game.transform);
            ((RectTransform)board.transform).anchoredPosition = new Vector2(0, 100);
            var tray = Kit.Add<FaSlotManager>("SlotManager", game.transform);
            ((RectTransform)tray.transform).anchoredPosition = new Vector2(0, -380);
            var levels = Kit.Add<FaLevelController>("LevelController");
            Kit.Set(levels, "blockContainer", board.transform);
            // The level controller and the game controller get the same tray instance.
            Kit.Set(levels, "slotManager", tray);
            var block = Kit.Prefab("Block", typeof(RectTransform), typeof(Image), typeof(FaBlock));
            ((RectTransform)block.transform).sizeDelta = new Vector2(100, 100);
            Kit.Set(levels, "blockPrefab", block);
            // Range(1, 9) yields nine sprites, Type1 to Type9.
            Kit.Set(levels, "blockSprites", Enumerable.Range(1, 9).Select(i => Sprite.Blank("Type" + i)).ToArray());
            Kit.Set(gc, "levelController", levels);
            Kit.Set(gc, "slotManager", tray);

            Kit.Add<Text>("winText", win.transform).text = "过关！";
            Kit.Add<Text>("gameOverText", over.transform).text = "插槽已满，游戏结束";
            // The retry button is neither stored nor wired here.
            Kit.Button("retryButton", over.transform, "再试一次");
            Kit.Add<FaAudioManager>("AudioManager");
        }
    }
}
