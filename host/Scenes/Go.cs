// Scene "Go" (Go*): Gomoku 13x13 against the AI; a click is a ray from the camera above onto the board's collider.
// Cell (x, z) lies at screen point (960 + 72 (x - 6), 540 + 72 (z - 6)).
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Go
    {
        public const string Name = "Go";

        public static void Build()
        {
            var cam = Kit.MainCamera(7.5f);
            cam.transform.position = new Vector3(0, 10, 0);
            cam.transform.rotation = Quaternion.Euler(90, 0, 0);   // looks down on the XZ board
            Kit.Add<GoGameManager>("GameManager");
            var board = Kit.Add<GoBoard>("Board");
            board.gameObject.AddComponent<BoxCollider>().size = new Vector3(13.5f, 0.1f, 13.5f);
            board.blackPiecePrefab = Kit.Prefab("BlackPiece", typeof(MeshRenderer));
            board.whitePiecePrefab = Kit.Prefab("WhitePiece", typeof(MeshRenderer));
            Kit.Add<GoAIManager>("AIManager").board = board;
            Kit.Add<GoSoundManager>("SoundManager");

            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<GoUIManager>("UIManager", canvas);
            ui.board = board;
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.losePanel = Kit.Panel("losePanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gamePanel.transform, "重新开始");
            ((RectTransform)ui.restartButton.transform).anchoredPosition = new Vector2(800, 440);   // beside the board
            ui.winImage = Kit.Go("winImage", ui.gamePanel.transform, typeof(Image));
            ui.loseRestartButton = Kit.Button("loseRestartButton", ui.losePanel.transform, "重新开始");
            ui.gameStateText = Kit.Add<Text>("gameStateText", canvas);
            foreach (var p in new[] { ui.gamePanel, ui.losePanel, ui.winImage }) p.SetActive(false);
        }
    }
}
