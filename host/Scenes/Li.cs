// Scene "Li" (Li*): join same-colour dots on a 9x9 grid by dragging; node (column c, row r) is at world (c - 4, r - 4),
// screen (960 + 108 (c - 4), 540 + 108 (r - 4)).
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Li
    {
        public const string Name = "Li";

        /// <summary>The host has no verb for a touch that moves while held: a press at a new point while the button is
        /// still down (an earlier "mouse X Y SECONDS") is taken as the finger moving there. Runs before the game's Update.</summary>
        public class Finger : MonoBehaviour
        {
            void Update()
            {
                if (Input.touchCount == 0 || Input.GetTouch(0).phase != TouchPhase.Began || Input.GetMouseButtonDown(0)) return;
                var t = Input.GetTouch(0);
                t.phase = TouchPhase.Moved;
                Input.SetTouches(new[] { t });
            }
        }

        public static void Build()
        {
            Kit.Add<Finger>("Finger");
            Kit.MainCamera(5f);
            var board = Kit.Go("GameBoard").transform;
            var grid = Kit.Add<LiGridManager>("GridManager");
            grid.gridContainer = Kit.Go("GridContainer", board).transform;
            grid.gridNodePrefab = Kit.Prefab("GridNode", typeof(SpriteRenderer), typeof(LiGridNode));
            var gm = Kit.Add<LiGameManager>("GameManager");
            gm.gameBoard = board;
            gm.gridManager = grid;
            gm.gridNodePrefab = grid.gridNodePrefab;
            gm.levelData = Kit.Add<LiLevelData>("LevelData");
            gm.dotPrefab = Kit.Prefab("Dot", typeof(SpriteRenderer), typeof(LiDot));
            gm.linePrefab = Kit.Prefab("Line", typeof(LineRenderer), typeof(LiLine));

            var canvas = Kit.Canvas().transform;
            var ui = gm.uiManager = Kit.Add<LiUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.timeText = Kit.Add<Text>("timeText", ui.gamePanel.transform);
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            ui.levelCompleteImage = Kit.Go("levelCompleteImage", ui.gamePanel.transform, typeof(Image));
            ui.gameOverText = Kit.Add<Text>("gameOverText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "继续游戏");
        }
    }
}
