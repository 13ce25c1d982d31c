// Scene "els" (els*, Board, Piece, Ghost): Tetris on a 14x20 tilemap; hold buttons move, a tap rotates, full lines score.
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Host.Scenes
{
    public static class Els
    {
        public const string Name = "els";

        public static void Build()
        {
            // The camera is kept so the screen adapter below can be given it.
            var cam = Kit.MainCamera(11f);
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<elsUIManager>("UIManager", canvas);
            ui.mainMenuPanel = Kit.Panel("mainMenuPanel", canvas);
            ui.gameUIPanel = Kit.Panel("gameUIPanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startGameButton = Kit.Button("startGameButton", ui.mainMenuPanel.transform, "开始游戏");
            ui.scoreText = Kit.Add<UnityEngine.UI.Text>("scoreText", ui.gameUIPanel.transform);
            // Each control button's object name and the UI field it is stored in are the same
            // string, and the buttons get no label.
            foreach (var b in new[] { "leftButton", "rightButton", "rotateButton", "downButton" })
                Kit.Set(ui, b, Kit.Button(b, ui.gameUIPanel.transform));
            ui.finalScoreText = Kit.Add<UnityEngine.UI.Text>("finalScoreText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");

            // the board: its tilemap and the falling piece as children, one tile a shape
            var board = Kit.Add<Board>("Board");
            // The board's tilemap is a child of the board and is not stored in any field.
            Kit.Go("Tilemap", board.transform, typeof(Tilemap));
            // The piece is also a child of the board, and the ghost tracks this same instance.
            var piece = Kit.Add<Piece>("Piece", board.transform);
            // One TetrominoData per enum value, in declaration order, each with its own tile named
            // after the value.
            board.tetrominoes = System.Enum.GetValues(typeof(Tetromino)).Cast<Tetromino>()
                .Select(t => new TetrominoData { tetromino = t, tile = Tile(t.ToString()) }).ToArray();
            var ghost = Kit.Add<Ghost>("Ghost");
            // The ghost gets a separate tilemap under its own object.
            Kit.Go("Tilemap", ghost.transform, typeof(Tilemap));
            ghost.tile = Tile("Ghost");
            ghost.board = board;
            ghost.trackingPiece = piece;

            var adapter = Kit.Add<ScreenAdapter>("ScreenAdapter");
            adapter.gameBoard = board.transform;
            adapter.mainCamera = cam;
            Kit.Add<elsScoreManager>("ScoreManager");
            Kit.Add<elsSoundManager>("SoundManager");
            Kit.Add<elsGameManager>("GameManager");
        }

        /// <summary>
        /// The tile is a fresh ScriptableObject with only its name set.
        /// </summary>
        static Tile Tile(string name) { var t = ScriptableObject.CreateInstance<Tile>(); t.name = name; return t; }
    }
}
