// Scene "Y_" (Y_*): people stand in a row, the house covers them, people walk in and out; pick the count among four.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the Y_ scene; all fields are assigned directly.
    /// </summary>
    public static class Y_
    {
        public const string Name = "Y_";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<Y_UIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.selectPanel = Kit.Panel("selectPanel", canvas);
            ui.victoryPanel = Kit.Panel("victoryPanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.countdownText = Kit.Add<Text>("countdownText", ui.gamePanel.transform);
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            // The loop writes the four unlabelled buttons into answerButtons by index, so that
            // array must already exist with at least four slots.
            for (int i = 0; i < 4; i++) ui.answerButtons[i] = Kit.Button("answerButton" + i, ui.selectPanel.transform, "");
            Kit.Add<Text>("victoryText", ui.victoryPanel.transform).text = "回答正确！";
            ui.resultText = Kit.Add<Text>("resultText", ui.gameOverPanel.transform);
            ui.restartButton = Kit.Button("restartButton", ui.gameOverPanel.transform, "重新开始");

            var people = Kit.Add<Y_CharacterController>("CharacterController");
            // The character and house prefabs each carry only a SpriteRenderer.
            people.characterPrefab = Kit.Prefab("Character", typeof(SpriteRenderer));
            people.housePrefab = Kit.Prefab("House", typeof(SpriteRenderer));
            people.characterContainer = Kit.Go("Characters").transform;
            people.spawnPoint = Kit.Go("SpawnPoint").transform;
            // The spawn point sits at x = -10, y = 0. housePosition is created but given no
            // position here.
            people.spawnPoint.position = new Vector3(-10f, 0f);
            people.housePosition = Kit.Go("HousePosition").transform;

            // The game manager is built last, so it can receive the UI, the character controller,
            // and the level and audio managers created just below.
            var gm = Kit.Add<Y_GameManager>("GameManager");
            gm.uiManager = ui;
            gm.characterController = people;
            gm.levelManager = Kit.Add<Y_LevelManager>("LevelManager");
            gm.audioManager = Kit.Add<Y_AudioManager>("AudioManager");
        }
    }
}
