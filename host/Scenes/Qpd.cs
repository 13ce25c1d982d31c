// Scene "qpd": rows of ten direction icons rise every 5 s; a tap turns an icon 45°, a row along one axis clears.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Qpd
    {
        public const string Name = "qpd";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The four panels are set by string name; the lines after this read ui.startPanel and
            // ui.levelPanel directly, so they rely on these Set calls having run first.
            var ui = Kit.Add<qpdUIManager>("UIManager", canvas);
            foreach (var panel in new[] { "startPanel", "levelPanel", "gamePanel", "gameOverPanel" })
                Kit.Set(ui, panel, Kit.Panel(panel, canvas));
            ui.startGameButton = Kit.Button("StartGameButton", ui.startPanel.transform, "开始游戏");
            // For i from 1 to 4, the same i builds the field name (level1Button and so on), the
            // object name and the label "第i关".
            for (int i = 1; i <= 4; i++) Kit.Set(ui, $"level{i}Button", Kit.Button($"Level{i}Button", ui.levelPanel.transform, $"第{i}关"));
            ui.scoreText = Kit.Add<Text>("ScoreText", ui.gamePanel.transform);
            Kit.Add<Text>("GameOverText", ui.gameOverPanel.transform).text = "游戏结束";

            var spawner = Kit.Add<qpdIconSpawner>("IconSpawner");
            spawner.spawnParent = Kit.Go("GameArea", ui.gamePanel.transform).transform;
            var spawnPoint = (RectTransform)Kit.Go("SpawnPoint", ui.gamePanel.transform).transform;
            // The spawn point sits 200 units below the centre of the game panel, under the game
            // area object.
            spawnPoint.anchoredPosition = new Vector2(0, -200f);
            spawner.spawnPoint = spawnPoint;
            // an icon: a container that moves, with the turning graphic inside
            var icon = Kit.Prefab("IconParent", typeof(RectTransform));
            // The Button and qpdIcon components sit on the inner child, not on the container that
            // the spawner receives as iconPrefab.
            Kit.Go("Icon", icon.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(qpdIcon));
            spawner.iconPrefab = icon;
            var score = Kit.Prefab("ScorePopup", typeof(RectTransform), typeof(Text), typeof(qpdScoreAnimation));
            // The popup template's text is fixed at "+100".
            score.GetComponent<Text>().text = "+100";
            spawner.scoreTextPrefab = score;

            Kit.Add<qpdGameManager>("GameManager");
            // The audio manager gets an AudioSource added to its own object.
            Kit.Add<qpdAudioManager>("AudioManager").gameObject.AddComponent<AudioSource>();
            Kit.Add<qpdInputSystemFixer>("InputSystemFixer");
        }
    }
}
