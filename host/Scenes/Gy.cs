// Scene "Gy" (Gy*, match-3 skills): enemies walk in from the right along the player's lane; matches on the 6x6 grid
// cast skills at them. Grid cell (x, y), row 0 at the bottom, is at screen (710 + 100 x, 90 + 100 y).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Gy
    {
        public const string Name = "Gy";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<GyUIManager>("UIManager", canvas);
            ui.startGamePanel = Kit.Panel("startGamePanel", canvas);
            ui.levelSelectPanel = Kit.Panel("levelSelectPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            ui.startButton = Kit.Button("startButton", ui.startGamePanel.transform, "开始游戏");
            // Level buttons are instanced into this container. The `Text` child made under the
            // prefab on the next line means each instance carries its own label.
            ui.levelButtonContainer = Kit.Go("levelButtonContainer", ui.levelSelectPanel.transform).transform;
            ui.levelButtonPrefab = Kit.Prefab("LevelButton", typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>();
            Kit.Go("Text", ui.levelButtonPrefab.transform, typeof(RectTransform), typeof(Text));
            var game = ui.gamePanel.transform;
            ui.levelText = Kit.Add<Text>("levelText", game);
            ui.scoreText = Kit.Add<Text>("scoreText", game);
            ui.healthText = Kit.Add<Text>("healthText", game);
            ui.shieldText = Kit.Add<Text>("shieldText", game);
            ui.restartButton = Kit.Button("restartButton", game, "重新开始");
            ui.victoryPanelObject = Kit.Go("victoryPanel", ui.gameOverPanel.transform, typeof(Image));
            Kit.Add<Text>("victoryText", ui.victoryPanelObject.transform).text = "胜利！";
            ui.defeatPanelObject = Kit.Go("defeatPanel", ui.gameOverPanel.transform, typeof(Image));
            Kit.Add<Text>("defeatText", ui.defeatPanelObject.transform).text = "失败";
            ui.retryButton = Kit.Button("retryButton", ui.gameOverPanel.transform, "再来一次");

            var grid = Kit.Add<GyMatchingSystem>("MatchingSystem");
            grid.gridContainer = (RectTransform)Kit.Go("Grid", game).transform;
            // The grid sits 200 units below the game panel's centre. With 90-unit tiles on the
            // 100-unit step, adjacent tiles leave a 10-unit gap.
            grid.gridContainer.anchoredPosition = new Vector2(0, -200);
            var tile = Kit.Prefab("Tile", typeof(RectTransform), typeof(Image));
            ((RectTransform)tile.transform).sizeDelta = new Vector2(90, 90);
            grid.tilePrefab = tile.GetComponent<Image>();
            // `Enum.GetNames` returns names in order of their values, so `tileSprites[i]` belongs
            // to the i-th `GySkillType`.
            grid.tileSprites = Enum.GetNames(typeof(GySkillType)).Select(Sprite.Blank).ToArray();

            Kit.Add<GyGameManager>("GameManager");
            Kit.Add<GyLevelManager>("LevelManager");
            Kit.Add<GyAudioManager>("AudioManager");
            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(GyPlayer));
            // Unity throws if the tag "Player" is not defined in the project's tag list.
            player.tag = "Player";
            // The player's y of 2.5 equals the spawn point's y below, which puts enemies in the
            // player's lane.
            player.transform.position = new Vector3(-7f, 2.5f);
            Body(player);
            player.GetComponent<GyPlayer>().playerRenderer = player.GetComponent<SpriteRenderer>();

            // one enemy prefab a type, in GyEnemyType's order: health, speed, attack damage, reward
            var spawner = Kit.Add<GyEnemySpawner>("EnemySpawner");
            var spawn = Kit.Go("SpawnPoint", spawner.transform).transform;
            spawn.position = new Vector3(9f, 2.5f);
            spawner.spawnPoints = new[] { spawn };
            // Each tuple is (maxHealth, moveSpeed, attackDamage), and its index is cast to
            // `GyEnemyType`. The array order must therefore follow that enum, covering values 0 to
            // 4. For example, index 2 gives health 90, speed 1 and damage 30.
            spawner.enemyPrefabs = new[] { (40, 2f, 20), (20, 3f, 10), (90, 1f, 30), (60, 2f, 20), (150, 1f, 40) }.Select((v, i) =>
            {
                var go = Kit.Prefab(((GyEnemyType)i) + "Enemy", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(GyEnemy));
                Body(go);
                var e = go.GetComponent<GyEnemy>();
                e.enemyType = (GyEnemyType)i; e.maxHealth = v.Item1; e.moveSpeed = v.Item2; e.attackDamage = v.Item3;
                return go;
            }).ToArray();

            // the thrown skills; Bomb, Stone and Water fly as a single-target shot, as Fire does
            var skills = Kit.Add<GySkillManager>("SkillManager");
            // Hurricane gets `GyHurricaneSkill`; every other type gets `GyFireSkill`. `skillType`
            // is set through `GySkillBase`, so the one line serves both component types.
            skills.skillPrefabs = new[] { GySkillType.Hurricane, GySkillType.Bomb, GySkillType.Stone, GySkillType.Fire, GySkillType.Water }.Select(t =>
            {
                var go = Kit.Prefab(t + "Skill", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), t == GySkillType.Hurricane ? typeof(GyHurricaneSkill) : typeof(GyFireSkill));
                Body(go);
                go.GetComponent<GySkillBase>().skillType = t;
                return go;
            }).ToArray();
        }

        /// <summary>
        /// Used for the player, every enemy prefab and every skill prefab. Contacts between them
        /// arrive as trigger events, and none of them is moved by the physics solver. The object
        /// must already have a `Collider2D` and a `Rigidbody2D`, or the property access throws.
        /// </summary>
        static void Body(GameObject go)
        {
            go.GetComponent<Collider2D>().isTrigger = true;
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }
    }
}
