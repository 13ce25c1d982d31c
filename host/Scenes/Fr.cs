// Scene "Fr" (Fr*): an 8x8 fruit match-3 on the left, a boss with an HP bar on the right. Cell (row, col) lies at world
// (-5.275 + 0.55 col, -2.275 + 0.55 row), on screen (390.3 + 59.4 col, 294.3 + 59.4 row).
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fr
    {
        public const string Name = "Fr";

        public static void Build()
        {
            Kit.MainCamera();
            // The canvas is kept as an object so FrUIAdapter can be added to it.
            var canvas = Kit.Canvas();
            canvas.gameObject.AddComponent<FrUIAdapter>();

            var boss = Kit.Add<FrBossManager>("BossManager", canvas.transform);
            boss.bossImage = Kit.Add<Image>("BossImage", canvas.transform);
            ((RectTransform)boss.bossImage.transform).anchoredPosition = new Vector2(500, 100);
            boss.healthSlider = Kit.Add<Slider>("HealthSlider", canvas.transform);
            boss.healthText = Kit.Add<Text>("HealthText", canvas.transform);
            // There are two bosses, with maximum health 30 and 60, in that order.
            boss.bossDataList = new[] { ("Boss1", 30), ("Boss2", 60) }
                .Select(b => new FrBossManager.BossData { bossSprite = Sprite.Blank(b.Item1), maxHealth = b.Item2 }).ToArray();

            var combo = Kit.Add<Text>("ComboText", canvas.transform);
            ((RectTransform)combo.transform).sizeDelta = new Vector2(200, 60);
            combo.gameObject.AddComponent<FrComboText>();
            Kit.Button("RestartButton", canvas.transform, "重新开始").gameObject.AddComponent<FrRestartButton>();
            ((RectTransform)GameObject.Find("RestartButton").transform).anchoredPosition = new Vector2(500, -400);

            var gm = Kit.Add<FrGameManager>("GameManager");
            gm.scoreText = Kit.Add<TextMeshProUGUI>("ScoreText", canvas.transform);
            // The board object sits at the world origin.
            gm.boardTransform = Kit.Go("Board").transform;
            var fruit = Kit.Prefab("Fruit", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(FrFruit));
            // A 0.2 radius gives 0.4-wide fruit on the 0.55 cell spacing, leaving 0.15 between
            // neighbours.
            fruit.GetComponent<CircleCollider2D>().radius = 0.2f;
            gm.fruitPrefab = fruit;
            // Sprite.Blank is passed as a method group, giving six sprites in the listed order.
            gm.fruitSprites = new[] { "apple", "banana", "grape", "orange", "pear", "strawberry" }.Select(Sprite.Blank).ToArray();
            gm.skillPrefab = Kit.Prefab("Skill", typeof(SpriteRenderer));
            var spawn = Kit.Go("SkillSpawnPoint").transform;
            // The spawn point at x = -3.3 lies within the board's columns, which run from x =
            // -5.275 to -1.425.
            spawn.position = new Vector3(-3.3f, 0);
            gm.skillSpawnPoint = spawn;
            Kit.Add<FrAudioManager>("AudioManager");
        }
    }
}
