// Scene "yuzhoudazhan" (Yz*): a ship at the bottom that moves and fires by itself, enemies and power-ups from above.
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the "yuzhoudazhan" scene in code: a UI manager with four panels and their buttons and
    /// texts, a game manager with its prefabs and spawn point, the player ship, audio, an exit
    /// manager and a background.
    /// </summary>
    public static class Yuzhoudazhan
    {
        public const string Name = "yuzhoudazhan";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<YzUIManager>("UIManager", canvas);
            // The order of these names matters, because In and the tuples below pick panels by
            // their index in this array: 0 select, 1 start, 2 game, 3 game over.
            var panels = new[] { "selectPanel", "startPanel", "gamePanel", "gameOverPanel" };
            foreach (var panel in panels) Kit.Set(ui, panel, Kit.Panel(panel, canvas));
            // Reads back the panel stored on the UI manager under panels[panel], so each button or
            // text below is parented to that panel.
            Transform In(int panel) => ((GameObject)Kit.Get(ui, panels[panel])).transform;
            // Each tuple is the manager's name for the button, the index of the panel it sits on
            // and its label; for example, ("restartButton", 3, ...) puts the restart button on
            // gameOverPanel.
            foreach (var (button, panel, label) in new[] { ("leftEyeButton", 0, "左眼"), ("rightEyeButton", 0, "右眼"), ("startGameButton", 1, "开始游戏"),
                ("leftMoveButton", 2, "←"), ("rightMoveButton", 2, "→"), ("restartButton", 3, "重新开始"), ("backToMenuButton", 3, "返回主菜单") })
                Kit.Set(ui, button, Kit.Button(button, In(panel), label));
            // The score text goes on the game panel (2); the final and high score texts go on the
            // game-over panel (3).
            foreach (var (text, panel) in new[] { ("currentScoreText", 2), ("finalScoreText", 3), ("highScoreText", 3) })
                Kit.Set(ui, text, Kit.Add<TMPro.TextMeshProUGUI>(text, In(panel)));

            var gm = Kit.Add<YzGameManager>("GameManager");
            Kit.Set(gm, "enemyPrefabs", new[] { Ship("Enemy", typeof(YzEnemyController)), Ship("Enemy2", typeof(YzEnemyController)) });
            Kit.Set(gm, "powerUpPrefabs", new[] { Ship("PowerUp", typeof(YzPowerUpController)) });
            Kit.Set(gm, "blueBulletPrefab", Ship("BlueBullet", typeof(YzBulletController)));
            Kit.Set(gm, "redBulletPrefab", Ship("RedBullet", typeof(YzBulletController)));
            // Enemies and power-ups share this one spawn point at y 4.5, near the top, while the
            // player starts at y -3.5.
            var spawn = Kit.Go("EnemySpawnArea").transform; spawn.position = new Vector3(0, 4.5f);
            Kit.Set(gm, "enemySpawnArea", spawn);
            Kit.Set(gm, "powerUpSpawnArea", spawn);

            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(YzPlayerController));
            player.tag = "Player";
            player.transform.position = new Vector3(0, -3.5f);
            // Kinematic, so gravity and forces do not move the ship.
            player.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Kit.Add<YzAudioManager>("AudioManager").gameObject.AddComponent<AudioSource>();
            Kit.Add<YzSceneExitManager>("SceneExitManager");
            Kit.Go("Background", null, typeof(MeshRenderer), typeof(background)).GetComponent<background>().ScrollX = 0f;   // the starfield scrolls down
        }

        /// <summary>
        /// Builds a prefab with the given script for an enemy, power-up or bullet; every one gets
        /// the same sprite, trigger collider and kinematic body at half size.
        /// </summary>
        static GameObject Ship(string name, System.Type script)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), script);
            // A trigger collider reports overlaps without pushing the other body away.
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            go.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
            return go;
        }
    }
}
