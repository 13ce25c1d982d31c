// Scene "eldavio1" (eldavio1*): a gun on the right fires left at targets on the rim of a spinning turntable; a level
// is won when every target is hit, lost when the bullets run out first.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Eldavio1
    {
        public const string Name = "eldavio1";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<eldavio1GameManager>("GameManager");
            var start = Kit.Panel("eldavioStartPanel", canvas);
            var game = Kit.Panel("eldavioGamePanel", canvas);
            game.AddComponent<sgdGraphicRaycastDisabler>();   // the HUD lets clicks through to the field
            var win = Kit.Panel("eldavioWinPanel", canvas);
            var fail = Kit.Panel("eldavioFailPanel", canvas);
            // Kit.Set names its field by a string, so renaming a field on the manager is not
            // caught by the compiler.
            Kit.Set(gm, "eldavioStartPanel", start);
            Kit.Set(gm, "eldavioGamePanel", game);
            Kit.Set(gm, "eldavioWinPanel", win);
            Kit.Set(gm, "eldavioFailPanel", fail);
            // Each button is created on the panel where it is used: start on the start panel, next
            // level on the win panel, restart on the fail panel.
            Kit.Set(gm, "eldavioStartButton", Kit.Button("eldavioStartButton", start.transform, "开始"));
            Kit.Set(gm, "eldavioNextLevelButton", Kit.Button("eldavioNextLevelButton", win.transform, "下一关"));
            Kit.Set(gm, "eldavioRestartButton", Kit.Button("eldavioRestartButton", fail.transform, "重新开始"));
            Kit.Set(gm, "eldavioLevelText", Kit.Add<Text>("eldavioLevelText", game.transform));
            Kit.Set(gm, "eldavioBulletCountText", Kit.Add<Text>("eldavioBulletCountText", game.transform));

            var table = Kit.Go("Turntable", null, typeof(SpriteRenderer), typeof(eldavio1TurntableController));
            // The turntable sits at x = -3 and the gun at x = 6, 9 units apart on the same y = 0
            // line.
            table.transform.position = new Vector3(-3f, 0f);
            Kit.Set(table.GetComponent<eldavio1TurntableController>(), "eldavioTurntableTransform", table.transform);   // the disc is the turntable itself
            var target = Kit.Prefab("Target", typeof(SpriteRenderer), typeof(BoxCollider2D));
            // The target template gets a trigger box with its default size.
            target.GetComponent<BoxCollider2D>().isTrigger = true;
            // The list holds this one template.
            Kit.Set(table.GetComponent<eldavio1TurntableController>(), "eldavioTargetPrefabs", new System.Collections.Generic.List<GameObject> { target });

            var gun = Kit.Go("Gun", null, typeof(SpriteRenderer), typeof(eldavio1GunController)).GetComponent<eldavio1GunController>();
            gun.transform.position = new Vector3(6f, 0f);
            var bullet = Kit.Prefab("Bullet", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(eldavio1Bullet));
            // The bullet is a 0.2 x 0.2 trigger box.
            bullet.GetComponent<BoxCollider2D>().isTrigger = true;
            bullet.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.2f);
            Kit.Set(gun, "eldavioBulletPrefab", bullet);
            // The fire button is a child of the game panel and is stored on the gun, not the
            // manager.
            Kit.Set(gun, "eldavioFireButton", Kit.Button("eldavioFireButton", game.transform, "发射"));
            // The turntable and gun reach the manager only after both are fully set up above.
            Kit.Set(gm, "eldavioTurntable", table.GetComponent<eldavio1TurntableController>());
            Kit.Set(gm, "eldavioGun", gun);
        }
    }
}
