// Scene "Tc" (Tc*): "逃出去". A launcher at the centre turns and fires on a tap; the obstacle of the difficulty, a disc
// 2 units out, circles the same centre the other way: a bullet that gets 4 units out escapes and scores, one that meets
// the disc fails the round.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Tc
    {
        public const string Name = "Tc";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<TcUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.titleText = Kit.Add<Text>("titleText", ui.startPanel.transform);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            ui.difficultyText = Kit.Add<Text>("difficultyText", ui.gamePanel.transform);

            var gm = Kit.Add<TcGameManager>("GameManager");
            gm.uiManager = ui;
            gm.audioManager = Kit.Add<TcAudioManager>("AudioManager");
            Kit.Add<TcSceneManager>("SceneManager");

            var launcher = Kit.Go("Launcher", null, typeof(SpriteRenderer), typeof(TcLauncher)).GetComponent<TcLauncher>();
            launcher.firePoint = Kit.Go("FirePoint", launcher.transform).transform;
            launcher.firePoint.localPosition = new Vector3(0, 0.5f);
            launcher.bulletParent = Kit.Go("Bullets").transform;
            var bullet = Kit.Prefab("Bullet", typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(TcBullet));
            bullet.tag = "Bullet";
            bullet.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            bullet.GetComponent<CircleCollider2D>().radius = 0.1f;
            launcher.bulletPrefab = bullet;
            gm.launcher = launcher;

            // one obstacle per difficulty, a little larger each level
            gm.obstacleParent = Kit.Go("Obstacles").transform;
            gm.obstaclePrefabs = Enumerable.Range(1, 10).Select(level =>
            {
                var o = Kit.Prefab("Obstacle" + level, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(TcObstacle));
                var disc = o.GetComponent<CircleCollider2D>();
                disc.offset = new Vector2(0, 2f);
                disc.radius = 0.55f + 0.05f * level;
                o.GetComponent<TcObstacle>().difficultyLevel = level;
                return o;
            }).ToArray();
        }
    }
}
