// Scene "yqzdl" (yqzdlGameManager): tap the wolves, the figures whose pattern lies in the hinted orientation, before time runs out.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Static builder for the yqzdl scene. Fields are set with Kit.Set by name.
    /// </summary>
    public static class Yqzdl
    {
        public const string Name = "yqzdl";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<yqzdlUIManager>("UIManager", canvas);
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始游戏"));
            var select = Kit.Panel("LevelSelectPanel", canvas);
            Kit.Set(ui, "levelSelectPanel", select);
            // Each level button uses its field name as its object name and takes the given label.
            foreach (var (field, label) in new[] { ("easyButton", "简单"), ("mediumButton", "中等"), ("hardButton", "困难") })
                Kit.Set(ui, field, Kit.Button(field, select.transform, label));
            // the game panel is a see-through HUD over the meadow: taps pass it to the figures
            var game = Kit.Panel("GamePanel", canvas);
            // With raycastTarget off, the full-screen panel image no longer catches taps meant for
            // the figures behind it.
            game.GetComponent<Image>().raycastTarget = false;
            Kit.Set(ui, "gamePanel", game);
            // The three HUD texts are named after the fields they fill.
            foreach (var field in new[] { "timerText", "hintText", "remainingWolvesText" }) Kit.Set(ui, field, Kit.Add<Text>(field, game.transform));
            Kit.Set(ui, "hintPatternImage", Kit.Add<Image>("hintPatternImage", game.transform));
            // The victory and fail panels are built alike, each with a text, a retry button and a
            // field binding.
            foreach (var (panel, retry, label) in new[] { ("VictoryPanel", "retryButtonVictory", "找到全部的狼！"), ("FailPanel", "retryButtonFail", "时间到") })
            {
                var p = Kit.Panel(panel, canvas);
                Kit.Add<Text>("Text", p.transform).text = label;
                // The field name is the panel name with its first letter lowered, for example
                // "VictoryPanel" becomes "victoryPanel" and "FailPanel" becomes "failPanel".
                Kit.Set(ui, panel.Substring(0, 1).ToLower() + panel.Substring(1), p);
                Kit.Set(ui, retry, Kit.Button(retry, p.transform, "再来一次"));
            }

            var gm = Kit.Add<yqzdlGameManager>("GameManager");
            // The sheep root has only a collider and its script; what it shows comes from the
            // child SpriteRenderer given to patternRenderer.
            var sheep = Kit.Prefab("Sheep", typeof(BoxCollider2D), typeof(yqzdlSheep));
            Kit.Set(sheep.GetComponent<yqzdlSheep>(), "patternRenderer", Kit.Go("Pattern", sheep.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            Kit.Set(gm, "sheepPrefab", sheep);
            Kit.Set(gm, "sheepContainer", Kit.Go("SheepContainer").transform);
            // the meadow: 14 x 7 world units in the middle of the view, figures at least 1.5 apart
            var area = Kit.Add<SpriteRenderer>("GameArea");
            // The area renderer is 14 x 7 world units and goes to the manager as areaSprite, along
            // with a minimum spacing of 1.5.
            area.size = new Vector2(14f, 7f);
            Kit.Set(gm, "areaSprite", area);
            Kit.Set(gm, "minDistance", 1.5f);
            // All three difficulties share this one blank sprite as their pattern.
            var pattern = Sprite.Blank("Stripes");
            // The grids come to 3x3 = 9, 4x4 = 16 and 4x5 = 20 cells, with wolves 1–2, 2–3 and 3–4
            // and 30, 45 and 60 seconds. difficultyLevel equals the array index, 0 to 2.
            Kit.Set(gm, "difficulties", new[]
            {
                new yqzdlDifficultyData { difficultyName = "简单", difficultyLevel = 0, patternSprite = pattern, gridRows = 3, gridColumns = 3, minWolfCount = 1, maxWolfCount = 2, gameTime = 30f },
                new yqzdlDifficultyData { difficultyName = "中等", difficultyLevel = 1, patternSprite = pattern, gridRows = 4, gridColumns = 4, minWolfCount = 2, maxWolfCount = 3, gameTime = 45f },
                new yqzdlDifficultyData { difficultyName = "困难", difficultyLevel = 2, patternSprite = pattern, gridRows = 4, gridColumns = 5, minWolfCount = 3, maxWolfCount = 4, gameTime = 60f },
            });
            // The audio manager and scene cleanup are added with no references set.
            Kit.Add<yqzdlAudioManager>("AudioManager");
            Kit.Add<yqzdlSceneCleanup>("SceneCleanup");
        }
    }
}
