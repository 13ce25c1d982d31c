// Scene "jisuxiaoqiu" (Js*, coloured-ball runner): the player runs down three lanes (x = -3, 0, 3) and changes lane
// with the arrow keys; crossing a section's platform changes its colour, each row of three balls must be met on the
// lane of the player's colour.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Jisuxiaoqiu
    {
        /// <summary>
        /// The scene name is all lower case, unlike the class name, and is kept as written.
        /// </summary>
        public const string Name = "jisuxiaoqiu";

        public static void Build()
        {
            // The follow component goes on the camera object itself.
            Kit.MainCamera().gameObject.AddComponent<JsSimpleCameraFollow>();
            var canvas = Kit.Canvas().transform;
            var scaler = canvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // With `ScaleWithScreenSize` at a 1920 by 1080 reference, the anchored positions used
            // for UI are in that reference space.
            scaler.referenceResolution = new Vector2(1920, 1080);
            var ui = Kit.Add<JsUIManager>("UIManager", canvas);
            ui.mainMenuPanel = Kit.Panel("mainMenuPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            // The panel's image does not catch pointer input.
            ui.gamePanel.GetComponent<Image>().raycastTarget = false;   // the HUD lets taps through to the lanes
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.pausePanel = Kit.Panel("pausePanel", canvas);
            ui.startGameButton = Kit.Button("startGameButton", ui.mainMenuPanel.transform, "开始游戏");
            ui.distanceText = Kit.Add<Text>("distanceText", ui.gamePanel.transform);
            ui.comboText = Kit.Add<Text>("comboText", ui.gamePanel.transform);
            ui.finalDistanceText = Kit.Add<Text>("finalDistanceText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");
            ui.backToMenuButton = Kit.Button("backToMenuButton", ui.gameOverPanel.transform, "返回菜单");
            ui.resumeButton = Kit.Button("resumeButton", ui.pausePanel.transform, "继续");
            ui.pauseBackToMenuButton = Kit.Button("pauseBackToMenuButton", ui.pausePanel.transform, "返回菜单");
            // This has to run after the HUD texts are made, because only texts already under the
            // game panel are switched off. A text added after this line would still catch pointer
            // input.
            foreach (var t in ui.gamePanel.GetComponentsInChildren<Text>()) t.raycastTarget = false;

            var gm = Kit.Add<JsGameManager>("GameManager");
            var player = Kit.Go("Player", null, typeof(MeshRenderer), typeof(JsPlayerController));
            player.tag = "Player";
            // A start at x 0 places the player in the middle of the three lanes.
            player.transform.position = new Vector3(0f, 1f, 0f);
            gm.playerController = player.GetComponent<JsPlayerController>();
            gm.uiManager = ui;
            // The chained assignment gives the manager its track generator and keeps it in `track`
            // for the prefab wiring below.
            var track = gm.trackGenerator = Kit.Add<JsTrackGenerator>("TrackGenerator");
            track.trackSectionPrefab = Kit.Prefab("TrackSection", typeof(MeshRenderer));
            // The platform and target-ball prefabs carry the `JsPlatform` and `JsTargetBall`
            // components their instances need.
            track.platformPrefab = Kit.Prefab("Platform", typeof(MeshRenderer), typeof(JsPlatform));
            track.targetBallPrefab = Kit.Prefab("TargetBall", typeof(MeshRenderer), typeof(JsTargetBall));
            Kit.Add<JsAudioManager>("AudioManager");
        }
    }
}
