// Scene "szxq" (szxq*): a 6x6 board of 600 x 600 at the screen centre; cell (row r, column c) is at screen
// (710 + 100 c, 790 - 100 r). Select a piece, click an empty cell to move it there; three alike in a line clear.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Szxq
    {
        public const string Name = "szxq";

        public static void Build()
        {
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<szxqGameManager>("GameManager");
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            var end = Kit.Panel("endPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "gamePanel", game);
            Kit.Set(gm, "endPanel", end);
            Kit.Set(gm, "startButton", Kit.Button("startButton", start.transform, "开始游戏"));
            Kit.Set(gm, "restartButton", Kit.Button("restartButton", end.transform, "重新开始"));
            Kit.Set(gm, "scoreText", Kit.Add<TextMeshProUGUI>("scoreText", game.transform));

            // the board takes the clicks on empty cells; the pieces on it take their own
            var board = (RectTransform)Kit.Go("BoardArea", game.transform, typeof(Image), typeof(szxqBoardClickHandler)).transform;
            board.sizeDelta = new Vector2(600, 600);
            Kit.Set(gm, "boardArea", board);
            var piece = Kit.Prefab("Piece", typeof(RectTransform), typeof(Image), typeof(szxqPiece));
            ((RectTransform)piece.transform).sizeDelta = new Vector2(100, 100);
            Kit.Set(gm, "piecePrefab", piece);
            Kit.Set(gm, "pieceSprites", Enumerable.Range(0, 5).Select(i => Sprite.Blank("Piece" + i)).ToArray());

            var audio = Kit.Add<szxqAudioManager>("AudioManager");
            Kit.Set(gm, "audioManager", audio);
            var cleanup = Kit.Add<szxqSceneCleanup>("SceneCleanup");
            Kit.Set(cleanup, "gameManager", gm);
            Kit.Set(cleanup, "audioManager", audio);
        }
    }
}
