// Scene "Xq" (Xq*): Chinese chess, red (the player) against the black AI. XqScreenAdapter scales the board by 0.88 at
// 1920x1080, so cell (x, y) lies at world (-4 + 0.88 x, -4.5 + 0.88 y), screen (960 + 95.04 x - 432, 540 + 95.04 y - 486).
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the Xq scene. Most links are made with Kit.Set by field name, so these
    /// strings must match the field names of the Xq scripts.
    /// </summary>
    public static class Xq
    {
        public const string Name = "Xq";

        public static void Build()
        {
            // The camera is kept in a local because the input manager receives it below.
            var cam = Kit.MainCamera(5f);
            var canvas = Kit.Canvas().transform;
            var board = Kit.Add<XqBoardManager>("Board");
            // The board's SpriteRenderer is added after Kit.Add, onto the same object as
            // XqBoardManager.
            board.gameObject.AddComponent<SpriteRenderer>();
            // The board manager receives the XqPiece component of the piece prefab, not its
            // GameObject.
            Kit.Set(board, "piecePrefab", Kit.Prefab("Piece", typeof(SpriteRenderer), typeof(XqPiece)).GetComponent<XqPiece>());
            // The game manager is created inline and given the board; no local is kept because
            // nothing later in Build refers to it.
            Kit.Set(Kit.Add<XqGameManager>("GameManager"), "boardManager", board);
            var input = Kit.Add<XqInputManager>("InputManager");
            Kit.Set(input, "boardManager", board);
            Kit.Set(input, "mainCamera", cam);
            // The AI player, audio manager, scene cleaner and mobile optimizer are added with no
            // references set here.
            Kit.Add<XqAIPlayer>("AIPlayer");
            Kit.Add<XqAudioManager>("AudioManager");
            Kit.Add<XqSceneCleaner>("SceneCleaner");
            Kit.Add<XqMobileOptimizer>("MobileOptimizer");
            // The adapter receives the canvas's CanvasScaler, which Kit.Canvas is expected to
            // provide, along with both the board transform and the board manager.
            var adapter = Kit.Add<XqScreenAdapter>("ScreenAdapter");
            Kit.Set(adapter, "canvasScaler", canvas.GetComponent<CanvasScaler>());
            Kit.Set(adapter, "boardTransform", board.transform);
            Kit.Set(adapter, "boardManager", board);

            // the panels by the names that XqUIManager looks for; buttons beside the board
            var ui = Kit.Add<XqUIManager>("UIManager", canvas);
            var start = Kit.Panel("GameStartPanel", canvas);
            var playing = Kit.Panel("GamePlayingPanel", canvas);
            var win = Kit.Panel("GameWinPanel", canvas);
            var lose = Kit.Panel("GameLosePanel", canvas);
            Kit.Set(ui, "gameStartPanel", start);
            Kit.Set(ui, "gamePlayingPanel", playing);
            // GameOverPanel is assigned but gets no children and no local, unlike the other four
            // panels.
            Kit.Set(ui, "gameOverPanel", Kit.Panel("GameOverPanel", canvas));
            Kit.Set(ui, "gameWinPanel", win);
            Kit.Set(ui, "gameLosePanel", lose);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始游戏"));
            Kit.Set(ui, "turnText", Kit.Add<Text>("TurnText", playing.transform));
            Kit.Set(ui, "turnIndicator", Kit.Add<Image>("TurnIndicator", playing.transform));
            // The restart button is moved to (800, 440) from its anchor on the playing panel.
            var restart = Kit.Button("RestartButton", playing.transform, "重新开始");
            ((RectTransform)restart.transform).anchoredPosition = new Vector2(800, 440);
            Kit.Set(ui, "restartButton", restart);
            var warning = Kit.Add<Text>("CheckWarningText", playing.transform);
            // The check warning starts inactive, so it shows only once something activates it.
            warning.gameObject.SetActive(false);
            Kit.Set(ui, "checkWarningText", warning);
            Kit.Add<Text>("WinText", win.transform).text = "你赢了！";
            Kit.Add<Text>("LoseText", lose.transform).text = "你输了！";
            // Only the lose panel gets a play-again button; the win panel holds just its text.
            var again = Kit.Button("PlayAgainButton", lose.transform, "再来一局");
            ((RectTransform)again.transform).anchoredPosition = new Vector2(800, 440);
            Kit.Set(ui, "losePlayAgainButton", again);
        }
    }
}
