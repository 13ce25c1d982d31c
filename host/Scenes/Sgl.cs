// Scene "Sgl" (Sgl*): fruit linking on a 7x7 grid at the canvas centre, 130 px a cell: fruit (x, y) at screen
// (960 + 130 (x - 3), 540 + 130 (y - 3)), row 0 at the bottom. A drag from a fruit crosses the fruits on its way.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Build puts together the fruit-linking scene, and DragHover, placed on the fruit prefab,
    /// supplies the enter and exit events that the host's single-jump drag would skip.
    /// </summary>
    public static class Sgl
    {
        public const string Name = "Sgl";

        /// <summary>Unity's input module sends enter and exit to the objects under a moving finger frame by frame; the host's
        /// drag goes from the press to its end at once, so this walks that segment and sends them to each UI object it crosses.</summary>
        public class DragHover : MonoBehaviour, IDragHandler
        {
            public void OnDrag(PointerEventData data)
            {
                // The walk starts with the dragged fruit counted as under the finger, so the first
                // step onto another fruit sends this one an exit.
                GameObject over = gameObject;
                // Samples fall at most 10 px apart: a 260 px drag (two cells) gives 26 steps, a 25
                // px drag gives ceil(2.5) = 3, and a zero-length drag gives 0, so the loop doesn't
                // run.
                int steps = Mathf.CeilToInt((data.position - data.pressPosition).magnitude / 10f);
                // Starting at 1 skips the press point, which the starting object already covers,
                // and ends exactly on the current position.
                for (int i = 1; i <= steps; i++)
                {
                    var hits = new List<RaycastResult>();
                    // Each sample is a fresh pointer event at fraction i/steps of the segment,
                    // raycast against everything the event system knows; hits[0] is the topmost
                    // result.
                    EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Vector2.Lerp(data.pressPosition, data.position, i / (float)steps) }, hits);
                    // GetEventHandler climbs from the hit object to the nearest one that handles
                    // pointer enter, so a hit on a fruit's selection frame counts as that fruit; a
                    // miss gives null.
                    var now = hits.Count > 0 ? ExecuteEvents.GetEventHandler<IPointerEnterHandler>(hits[0].gameObject) : null;
                    // Samples that stay on the same object send nothing, so each crossing yields
                    // one exit and one enter.
                    if (now == over) continue;
                    // Exit goes before enter, and both get the drag's own data, so handlers see
                    // the real press position.
                    if (over != null) ExecuteEvents.Execute<IPointerExitHandler>(over, data, (h, d) => h.OnPointerExit(d));
                    if (now != null) ExecuteEvents.Execute<IPointerEnterHandler>(now, data, (h, d) => h.OnPointerEnter(d));
                    over = now;
                }
            }
        }

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas();
            var adapter = canvas.gameObject.AddComponent<SglCanvasAdapter>();
            adapter.targetCanvas = canvas;
            adapter.canvasScaler = canvas.GetComponent<CanvasScaler>();

            var ui = Kit.Add<SglUIManager>("UIManager", canvas.transform);
            ui.startPanel = Kit.Panel("startPanel", canvas.transform);
            ui.startGameButton = Kit.Button("startGameButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas.transform);
            ui.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            ((RectTransform)ui.scoreText.transform).anchoredPosition = new Vector2(0, 510);
            ui.comboText = Kit.Add<Text>("comboText", ui.gamePanel.transform);
            // The grid container sits under the game panel, so the fruits show and hide with it.
            var container = (RectTransform)Kit.Go("gridContainer", ui.gamePanel.transform).transform;
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas.transform);
            ui.finalScoreText = Kit.Add<Text>("finalScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "再玩一次");
            ((RectTransform)ui.restartButton.transform).anchoredPosition = new Vector2(0, -200);

            // DragHover rides on the fruit prefab beside its Button, so a drag that begins on any
            // fruit reaches OnDrag.
            var fruit = Kit.Prefab("Fruit", typeof(RectTransform), typeof(Image), typeof(Button), typeof(SglFruit), typeof(DragHover));
            ((RectTransform)fruit.transform).sizeDelta = new Vector2(110, 110);
            // The frame is 120 px against the fruit's 110, so it rings the fruit by 5 px on each
            // side.
            var frame = Kit.Go("SelectionFrame", fruit.transform, typeof(RectTransform), typeof(Image));
            ((RectTransform)frame.transform).sizeDelta = new Vector2(120, 120);
            var f = fruit.GetComponent<SglFruit>();
            f.fruitImage = fruit.GetComponent<Image>();
            f.clickButton = fruit.GetComponent<Button>();
            f.selectionFrameImage = frame.GetComponent<Image>();
            // Both sprite arrays are built from this one list in the same order, so index k is the
            // same fruit asleep and awake.
            var kinds = new[] { "apple", "banana", "grape", "orange", "pear", "strawberry" };
            f.sleepSprites = kinds.Select(k => Sprite.Blank(k + "_sleep")).ToArray();
            f.awakeSprites = kinds.Select(k => Sprite.Blank(k + "_awake")).ToArray();

            var grid = Kit.Add<SglGridManager>("GridManager");
            grid.fruitPrefab = fruit;
            grid.gridContainer = container;
            var score = Kit.Add<SglScoreManager>("ScoreManager");
            score.uiManager = ui;
            var audio = Kit.Add<SglAudioManager>("AudioManager");
            // The game manager is handed every other manager and the canvas adapter; the score
            // manager shares the same UI manager.
            var gm = Kit.Add<SglGameManager>("GameManager");
            gm.uiManager = ui;
            gm.gridManager = grid;
            gm.scoreManager = score;
            gm.audioManager = audio;
            gm.canvasAdapter = adapter;
        }
    }
}
