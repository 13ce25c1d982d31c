// Scene "zalnotor" (zalnotorGameManager): a picture shows, then flashes; up for a vertical one, down for a horizontal one.
// A right answer moves up a level, a wrong one down, within 1 to 12.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Zalnotor
    {
        public const string Name = "zalnotor";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<zalnotorUIManager>("UIManager", canvas);
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "startButton", Kit.Button("StartButton", start.transform, "开始游戏"));
            var game = Kit.Panel("GamePanel", canvas);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "levelText", Kit.Add<Text>("LevelText", game.transform));
            Kit.Set(ui, "successObject", Kit.Go("Success", game.transform, typeof(Image)));
            Kit.Set(ui, "failObject", Kit.Go("Fail", game.transform, typeof(Image)));

            var gm = Kit.Add<zalnotorGameManager>("GameManager");
            Kit.Set(gm, "imageDisplay", Kit.Add<Image>("ImageDisplay", game.transform));
            Kit.Set(gm, "upButton", Kit.Button("UpButton", game.transform, "上"));
            Kit.Set(gm, "downButton", Kit.Button("DownButton", game.transform, "下"));
            // the level-data asset: a vertical and a horizontal picture for each of the 12 levels
            var data = ScriptableObject.CreateInstance<zalnotorLevelData>();
            var levels = new zalnotorLevelData.LevelSprites[12];
            for (int i = 0; i < 12; i++)
                levels[i] = new zalnotorLevelData.LevelSprites { verticalSprite = Sprite.Blank($"level{i + 1}_vertical"), horizontalSprite = Sprite.Blank($"level{i + 1}_horizontal") };
            Kit.Set(data, "levels", levels);
            Kit.Set(gm, "levelData", data);
            Kit.Add<zalnotorAudioManager>("AudioManager");
            Kit.Add<zalnotorSceneCleanup>("SceneCleanup");
        }
    }
}
