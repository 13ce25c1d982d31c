// Scene "Bl" (BlGameManager): block shooter; the ship at the bottom fires by itself at falling rows of numbered blocks.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Bl scene. BlUIManager gets three panels on a canvas; then come the player, the
    /// bullet and block prefabs, and the manager objects. Fields are assigned directly, not by name
    /// string.
    /// </summary>
    public static class Bl
    {
        public const string Name = "Bl";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<BlUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startGameButton = Kit.Button("startGameButton", ui.startPanel.transform, "开始游戏");
            ui.restartGameButton = Kit.Button("restartGameButton", ui.gameOverPanel.transform, "重新开始");
            ui.scoreText = Kit.Add<TextMeshProUGUI>("scoreText", ui.gamePanel.transform);
            // The in-game score is a TextMeshPro text, while the final score on the game-over
            // panel is a legacy uGUI Text.
            ui.finalScoreText = Kit.Add<Text>("finalScoreText", ui.gameOverPanel.transform);

            // the ship fits between the neighbours of the block column above it
            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(BlPlayerController));
            // Unity throws when a tag that is not defined in the project is assigned, so "Player"
            // must exist in the tag list.
            player.tag = "Player";
            player.transform.position = new Vector3(0, -4f);
            player.transform.localScale = new Vector3(0.6f, 0.6f, 1f);
            // A kinematic body is not moved by gravity or collisions. The ship changes position
            // only when its position is set.
            player.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var pc = player.GetComponent<BlPlayerController>();
            pc.leftMoveButton = Kit.Button("leftMoveButton", ui.gamePanel.transform, "左");
            pc.rightMoveButton = Kit.Button("rightMoveButton", ui.gamePanel.transform, "右");

            var bullet = Kit.Prefab("Bullet", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BlBullet));
            // The quarter scale is set on the prefab, so every bullet instantiated from it keeps
            // that size.
            bullet.transform.localScale = new Vector3(0.25f, 0.25f, 1f);
            Kit.Add<BlBulletManager>("BulletManager").normalBulletPrefab = bullet;

            var blocks = Kit.Add<BlBlockManager>("BlockManager");
            blocks.blockPrefab = Kit.Prefab("Block", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BlBlock));
            blocks.powerUpPrefab = Kit.Prefab("PowerUp", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(BlPowerUp));
            // Power-ups get a trigger collider that reports overlaps without blocking anything.
            // The block prefab keeps a solid collider.
            blocks.powerUpPrefab.GetComponent<BoxCollider2D>().isTrigger = true;
            blocks.powerUpPrefab.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
            blocks.spawnPoint = Kit.Go("SpawnPoint").transform;
            // The spawn point is at y 5.5 and the ship at y -4, so new rows start 9.5 units above
            // the ship.
            blocks.spawnPoint.position = new Vector3(0, 5.5f);

            Kit.Add<BlScoreManager>("ScoreManager");
            Kit.Add<BlAudioManager>("AudioManager");
            Kit.Add<BlGameManager>("GameManager");
        }
    }
}
