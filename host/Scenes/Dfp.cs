// Scene "Dfp" (DfpGameManager): clay discs; pick an eye, and after a 3 s countdown a disc of that eye's colour crosses; tap it.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Dfp scene: selection, start and game panels on the UI manager, the game manager
    /// and spawner objects, and a gun and a crosshair.
    /// </summary>
    public static class Dfp
    {
        public const string Name = "Dfp";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<DfpUIManager>("UIManager", canvas);
            // The eye buttons go on the selection panel and the start button on the start panel.
            // The score, countdown and popups are all children of the game panel.
            ui.selectionPanel = Kit.Panel("selectionPanel", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.leftEyeButton = Kit.Button("leftEyeButton", ui.selectionPanel.transform, "左眼");
            ui.rightEyeButton = Kit.Button("rightEyeButton", ui.selectionPanel.transform, "右眼");
            ui.startGameButton = Kit.Button("startGameButton", ui.startPanel.transform, "开始");
            ui.scoreText = Kit.Add<TextMeshProUGUI>("scoreText", ui.gamePanel.transform);
            ui.countdownBackground = Kit.Add<Image>("countdownBackground", ui.gamePanel.transform);
            ui.countdownText = Kit.Add<TextMeshProUGUI>("countdownText", ui.gamePanel.transform);
            ui.popupObject1 = Kit.Go("popupObject1", ui.gamePanel.transform, typeof(Image));
            ui.popupObject2 = Kit.Go("popupObject2", ui.gamePanel.transform, typeof(Image));

            // An AudioSource is added to the same object as the game manager.
            Kit.Add<DfpGameManager>("GameManager").gameObject.AddComponent<AudioSource>();
            Kit.Add<DfpMobileAdapter>("MobileAdapter");
            var spawner = Kit.Add<DfpDiscSpawner>("DiscSpawner");
            // The blue and red disc prefabs are built identically by Disc and differ only in name.
            spawner.blueDiscPrefab = Disc("BlueDisc");
            spawner.redDiscPrefab = Disc("RedDisc");

            // The gun and crosshair are scene objects, not prefabs, and neither is assigned to any
            // field here.
            Kit.Go("Gun", null, typeof(SpriteRenderer), typeof(Animator), typeof(DfpGunController));
            Kit.Go("Crosshair", null, typeof(SpriteRenderer), typeof(DfpCrosshairController));
        }

        /// <summary>
        /// Makes a disc prefab with a trigger circle collider and a body, so taps and crossings are
        /// not blocked by physical contact.
        /// </summary>
        static GameObject Disc(string name)
        {
            var go = Kit.Prefab(name, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(DfpDiscController));
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            return go;
        }
    }
}
