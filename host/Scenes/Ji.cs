// Scene "Ji" (IxroDorManager, Ji*): an eye drill; a ball sweeps left and right for 60 s, then 30 s of rest, in a loop.
using TMPro;
using UnityEngine;

namespace Host.Scenes
{
    public static class Ji
    {
        public const string Name = "Ji";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<JiUIController>("UIController", canvas);
            // The three panels hang under the UI controller's object, not directly under the
            // canvas.
            var start = Kit.Panel("StartPanel", ui.transform);
            var game = Kit.Panel("GamePanel", ui.transform);
            var rest = Kit.Panel("RestPanel", ui.transform);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "restPanel", rest);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始训练"));
            Kit.Set(ui, "gameTimerText", Kit.Add<TextMeshProUGUI>("TimerText", game.transform));
            Kit.Set(ui, "restTipText", Kit.Add<TextMeshProUGUI>("RestTipText", rest.transform));
            Kit.Set(ui, "restTimerText", Kit.Add<TextMeshProUGUI>("RestTimerText", rest.transform));

            var ball = Kit.Go("Ball", null, typeof(SpriteRenderer), typeof(JiBallMovement)).GetComponent<JiBallMovement>();
            // Each tuple's name is both the edge object's name and the `JiBallMovement` member it
            // fills. The edges sit at x -7 and x 7 on y 0.
            foreach (var (field, x) in new[] { ("leftPoint", -7f), ("rightPoint", 7f) })
            {
                var edge = Kit.Go(field).transform; edge.position = new Vector3(x, 0);
                Kit.Set(ball, field, edge);
            }
            Kit.Add<JiTimerSystem>("TimerSystem");
            // The `AudioSource` and `JiAudioManager` are placed together on one object.
            Kit.Go("AudioManager", null, typeof(AudioSource), typeof(JiAudioManager));
            // The game manager's type is `IxroDorManager`, though its object is named
            // "GameManager".
            Kit.Add<IxroDorManager>("GameManager");
        }
    }
}
