// Scene "Zh" (ZhGameManager, Zh*): 综合肌肉训练; a ball runs left, right, down and up for 60 s, then 30 s of rest, in a loop.
using TMPro;
using UnityEngine;

namespace Host.Scenes
{
    public static class Zh
    {
        public const string Name = "Zh";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The controller gets the three panels, the start button and the three texts under the
            // names set below.
            var ui = Kit.Add<ZhUIController>("UIController", canvas);
            var start = Kit.Panel("StartPanel", canvas);
            var game = Kit.Panel("GamePanel", canvas);
            var rest = Kit.Panel("RestPanel", canvas);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "restPanel", rest);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始训练"));
            Kit.Set(ui, "gameTimerText", Kit.Add<TextMeshProUGUI>("GameTimerText", game.transform));
            Kit.Set(ui, "restTimerText", Kit.Add<TextMeshProUGUI>("RestTimerText", rest.transform));
            Kit.Set(ui, "restTipText", Kit.Add<TextMeshProUGUI>("RestTipText", rest.transform));

            // The ball carries a SpriteRenderer and a Rigidbody2D beside ZhBallMovement, with no
            // collider, and is created with no parent.
            Kit.Go("Ball", null, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(ZhBallMovement));
            Kit.Add<ZhTimerSystem>("TimerSystem");
            // The AudioSource sits on the same object as ZhAudioManager.
            Kit.Go("AudioManager", null, typeof(AudioSource), typeof(ZhAudioManager));
            // The game manager is added last, after the UI, ball, timer and audio objects exist.
            Kit.Add<ZhGameManager>("GameManager");
        }
    }
}
