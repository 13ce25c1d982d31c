// Scene "bwcb" (BaoweiChengbao, 保卫城堡): monsters marked A-D walk to the castle in the middle; a letter button kills
// the nearest monster of that letter for a point; the third monster to reach the castle ends the game.
using BaoweiChengbao;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Bwcb
    {
        public const string Name = "bwcb";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<bwcbUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("StartPanel", canvas);
            ui.startGameButton = Kit.Button("StartGameButton", ui.startPanel.transform, "开始游戏");
            // the game panel is a HUD over the field: the score and the four letter buttons
            ui.gamePanel = Kit.Panel("GamePanel", canvas);
            ui.gamePanel.GetComponent<Image>().raycastTarget = false;
            ui.scoreTextTMP = Kit.Add<TextMeshProUGUI>("ScoreText", ui.gamePanel.transform);
            ui.scoreTextUGUI = Kit.Add<Text>("ScoreTextUGUI", ui.gamePanel.transform);
            ui.buttonA = Kit.Button("ButtonA", ui.gamePanel.transform, "A");
            ui.buttonB = Kit.Button("ButtonB", ui.gamePanel.transform, "B");
            ui.buttonC = Kit.Button("ButtonC", ui.gamePanel.transform, "C");
            ui.buttonD = Kit.Button("ButtonD", ui.gamePanel.transform, "D");
            ui.gameOverPanel = Kit.Panel("GameOverPanel", canvas);
            Kit.Add<Text>("Text", ui.gameOverPanel.transform).text = "城堡被攻破了";
            ui.retryButton = Kit.Button("RetryButton", ui.gameOverPanel.transform, "重新开始");

            var castle = Kit.Go("Castle", null, typeof(SpriteRenderer), typeof(bwcbCastle)).GetComponent<bwcbCastle>();
            var spawner = Kit.Add<bwcbMonsterSpawner>("MonsterSpawner");
            spawner.monsterPrefab = Kit.Prefab("Monster", typeof(SpriteRenderer), typeof(bwcbMonster));
            spawner.spritesA = new[] { Sprite.Blank("monsterA") };
            spawner.spritesB = new[] { Sprite.Blank("monsterB") };
            spawner.spritesC = new[] { Sprite.Blank("monsterC") };
            spawner.spritesD = new[] { Sprite.Blank("monsterD") };
            spawner.castleWorldTarget = castle.transform;

            var gm = Kit.Add<bwcbGameManager>("GameManager");
            gm.monsterSpawner = spawner;
            gm.castle = castle;
            gm.castleWorldTarget = castle.transform;
            gm.uiManager = ui;
            var audio = gm.audioManager = Kit.Add<bwcbAudioManager>("AudioManager");
            audio.bgmSource = audio.gameObject.AddComponent<AudioSource>();
            audio.sfxSource = audio.gameObject.AddComponent<AudioSource>();
        }
    }
}
