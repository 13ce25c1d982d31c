// Scene "Bw" (BwGameManager): archery defence; the archer on the left moves up and down and shoots waves of swaying enemies.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Bw scene: four panels, one arrow prefab shared by the archer and the ranged
    /// enemy, and a level manager holding two enemy prefabs and a spawn area.
    /// </summary>
    public static class Bw
    {
        public const string Name = "Bw";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<BwUIManager>("UIManager", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.winPanel = Kit.Panel("winPanel", canvas);
            ui.losePanel = Kit.Panel("losePanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startPanel.transform, "开始游戏");
            ui.restartButton = Kit.Button("restartButton", ui.losePanel.transform, "重新开始");
            ui.levelText = Kit.Add<Text>("levelText", ui.gamePanel.transform);
            // The win and lose captions are fixed here, and only the lose panel gets a restart
            // button.
            Kit.Add<Text>("winText", ui.winPanel.transform).text = "胜利！";
            Kit.Add<Text>("loseText", ui.losePanel.transform).text = "失败";

            Kit.Add<BwGameManager>("GameManager");
            // One arrow prefab serves both sides: the player and the ranged enemy below are both
            // given it.
            var arrow = Kit.Prefab("Arrow", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(BwArrow));
            // A 0.2-radius trigger on a kinematic body reports hits as overlaps, and physics
            // forces do not move it.
            arrow.GetComponent<CircleCollider2D>().isTrigger = true;
            arrow.GetComponent<CircleCollider2D>().radius = 0.2f;
            arrow.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;

            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(BwPlayer));
            // The archer stands at x -7 and the enemy spawn area at x 7, leaving 14 units between
            // them.
            player.transform.position = new Vector3(-7f, 0f);
            var archer = player.GetComponent<BwPlayer>();
            archer.arrowPrefab = arrow;
            // The player's shoot point is 0.5 to its right. The ranged enemy's is -0.5, toward the
            // archer's side.
            archer.shootPoint = ShootPoint(player, 0.5f);

            var levels = Kit.Add<BwLevelManager>("LevelManager");
            levels.meleeEnemyPrefab = Enemy("MeleeEnemy", typeof(BwMeleeEnemy));
            levels.rangedEnemyPrefab = Enemy("RangedEnemy", typeof(BwRangedEnemy));
            var ranged = levels.rangedEnemyPrefab.GetComponent<BwRangedEnemy>();
            ranged.arrowPrefab = arrow;
            ranged.shootPoint = ShootPoint(levels.rangedEnemyPrefab, -0.5f);
            levels.enemySpawnArea = Kit.Go("EnemySpawnArea").transform;
            levels.enemySpawnArea.position = new Vector3(7f, 0f);
        }

        /// <summary>
        /// Makes an enemy prefab from the given behaviour script. Both enemy types share the
        /// sprite, the trigger box collider and the body set up here.
        /// </summary>
        static GameObject Enemy(string name, System.Type script)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), script);
            go.GetComponent<BoxCollider2D>().isTrigger = true;
            return go;
        }

        /// <summary>
        /// Adds a ShootPoint child at local offset x. As a child it follows its owner, and when the
        /// owner is a prefab the point becomes part of that prefab.
        /// </summary>
        static Transform ShootPoint(GameObject owner, float x)
        {
            var point = Kit.Go("ShootPoint", owner.transform).transform;
            point.localPosition = new Vector3(x, 0f);
            return point;
        }
    }
}
