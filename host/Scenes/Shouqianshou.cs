// Scene "shouqianshou" (eldavio*, 手牵手): pairs of animal tiles laid out at random; a line dragged from a tile to its
// twin sends the tile along it; every pair joined wins the level, touching another tile on the way fails it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Shouqianshou
    {
        public const string Name = "shouqianshou";

        public static void Build()
        {
            Kit.MainCamera(6f);   // the tiles' area is 20 x 10 around the origin
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<eldavioUIManager>("UIManager", canvas);
            foreach (var panel in new[] { "startPanel", "gamePanel", "victoryPanel", "failPanel" })
                Kit.Set(ui, panel, Kit.Panel(panel, canvas));
            Kit.Set(ui, "startButton", Kit.Button("startButton", ((GameObject)Kit.Get(ui, "startPanel")).transform, "开始"));
            Kit.Set(ui, "nextLevelButton", Kit.Button("nextLevelButton", ((GameObject)Kit.Get(ui, "victoryPanel")).transform, "下一关"));
            Kit.Set(ui, "retryButton", Kit.Button("retryButton", ((GameObject)Kit.Get(ui, "failPanel")).transform, "重试"));
            Kit.Set(ui, "victoryImage", Kit.Add<Image>("victoryImage", ((GameObject)Kit.Get(ui, "victoryPanel")).transform));
            Kit.Set(ui, "levelText", Kit.Add<Text>("levelText", ((GameObject)Kit.Get(ui, "gamePanel")).transform));

            var gm = Kit.Add<eldavioGameManager>("GameManager");
            var tile = Kit.Prefab("Pattern", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(eldavioPattern));
            Kit.Go("futouxiagn", tile.transform, typeof(SpriteRenderer));
            Kit.Set(gm, "patternPrefab", tile);
            Kit.Set(gm, "animalSprites", new Sprite[8]);
            Kit.Add<eldavioLineManager>("LineManager").gameObject.AddComponent<LineRenderer>();
            Kit.Add<eldavioSceneManager>("SceneManager");
        }
    }
}
