// Scene "Ya" (YaGameManager, YaUIController): a dot circles a square for 60 s ("mm:ss"), then 10 s of rest, in a loop.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the Ya scene, which wires the game manager, the UI controller and the
    /// panel fader to one another.
    /// </summary>
    public static class Ya
    {
        public const string Name = "Ya";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<YaGameManager>("GameManager");
            // YaPanelTransition and YaUIController share a single object under the canvas.
            var ui = Kit.Go("UIController", canvas, typeof(YaPanelTransition), typeof(YaUIController));
            var uc = ui.GetComponent<YaUIController>();
            var fade = ui.GetComponent<YaPanelTransition>();

            // The start panel gets a CanvasGroup that is not handed to anything here.
            var start = Kit.Panel("StartPanel", canvas); start.AddComponent<CanvasGroup>();
            uc.startButton = Kit.Button("StartButton", start.transform, "开始");
            var game = Kit.Panel("GamePanel", canvas);
            var rest = Kit.Panel("RestPanel", canvas);
            // The chained assignment gives the UI controller and the game manager the same game
            // panel object.
            uc.startPanel = start; uc.gamePanel = gm.gamePanel = game; gm.restPanel = rest;
            // The fader receives the CanvasGroups added to the game and rest panels, not the
            // panels themselves.
            fade.gamePanel = game.AddComponent<CanvasGroup>();
            fade.restPanel = rest.AddComponent<CanvasGroup>();
            // The UI controller and the game manager are linked, and the manager gets the fader.
            uc.gameManager = gm; gm.panelTransition = fade;

            gm.timerText = Kit.Add<Text>("TimerText", game.transform);
            uc.pauseButton = Kit.Button("PauseButton", game.transform, "暂停");
            uc.returnButton = Kit.Button("ReturnButton", game.transform, "返回");
            // The square is 600 x 600 under the game panel.
            var square = Kit.Go("Square", game.transform, typeof(Image)).GetComponent<RectTransform>();
            square.sizeDelta = new Vector2(600f, 600f);
            var dot = Kit.Go("Dot", game.transform, typeof(Image), typeof(YaDotMovement)).GetComponent<YaDotMovement>();
            // The dot and the game manager reference each other, and the dot also gets the square
            // it moves around.
            dot.squareTransform = square; dot.gameManager = gm; gm.dotMovement = dot;
            Kit.Add<Text>("RestTip", rest.transform).text = "休息一下";
            // The rest timer text sits under the rest panel.
            gm.restTimerText = Kit.Add<Text>("RestTimerText", rest.transform);
        }
    }
}
