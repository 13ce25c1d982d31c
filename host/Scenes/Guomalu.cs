// Scene "Guomalu" (Guomalu*, cross the road): after a 3-2-1 the light turns blue and red every 3 s; a tap steps the
// walker one unit right on blue and sends it back to the start on red; reaching the far side restarts after 2 s.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Guomalu
    {
        public const string Name = "Guomalu";

        public static void Build()
        {
            Kit.MainCamera();
            // the walker first, so it keeps its own start when the manager resets it
            var walker = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(Animator), typeof(GuomaluPlayerController));
            walker.transform.position = new Vector3(-4f, -2f);
            var goal = Kit.Go("WinPosition").transform;
            goal.position = new Vector3(4f, -2f);

            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<GuomaluUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.startGameButton = Kit.Button("startGameButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            var light = Kit.Add<GuomaluTrafficLight>("TrafficLight", ui.gamePanel.transform);
            light.lightImage = light.gameObject.AddComponent<Image>();
            ui.countdownPanel = Kit.Panel("countdownPanel", ui.gamePanel.transform);
            ui.countdownText = Kit.Add<Text>("countdownText", ui.countdownPanel.transform);

            var audio = Kit.Add<GuomaluAudioManager>("AudioManager");
            audio.audioSource = audio.gameObject.AddComponent<AudioSource>();
            var gm = Kit.Add<GuomaluGameManager>("GameManager");
            gm.playerController = walker.GetComponent<GuomaluPlayerController>();
            gm.playerWinPosition = goal;
            gm.playerStartPosition = walker.transform;
            gm.trafficLight = light;
            gm.uiManager = ui;
            gm.audioManager = audio;
            Kit.Add<GuomaluSceneManager>("SceneManager");
        }
    }
}
