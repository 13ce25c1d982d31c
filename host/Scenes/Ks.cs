// Scene "Ks" (Ks*, see-saw): two kinds of animal stand on a see-saw in different numbers; the player taps the icon of
// the side with more; a check or a cross shows, and 2 s later a new round.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ks
    {
        public const string Name = "Ks";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The resolution component goes on the canvas object itself.
            canvas.gameObject.AddComponent<KsResolutionManager>();
            var ui = Kit.Add<KsUIManager>("UIManager", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var game = Kit.Panel("gamePanel", canvas);
            Kit.Set(ui, "startPanel", start);
            Kit.Set(ui, "gamePanel", game);
            Kit.Set(ui, "startButton", Kit.Button("startButton", start.transform, "开始"));
            // Names such as "leftAnimalButton" and "rightAnimalIcon" are built by concatenation
            // and must match the UI manager's members. Each icon `Image` is a child of its button.
            foreach (var side in new[] { "left", "right" })
            {
                var button = Kit.Button(side + "AnimalButton", game.transform);
                Kit.Set(ui, side + "AnimalButton", button);
                Kit.Set(ui, side + "AnimalIcon", Kit.Add<Image>(side + "AnimalIcon", button.transform));
            }
            Kit.Set(ui, "successImage", Kit.Go("successImage", game.transform, typeof(Image)));
            Kit.Set(ui, "failImage", Kit.Go("failImage", game.transform, typeof(Image)));
            Kit.Set(ui, "animalSprites", new Sprite[4]);   // in the order of the animal prefabs
            Kit.Add<KsUIAnimator>("UIAnimator");

            var seeSaw = Kit.Add<KsSeeSawController>("SeeSaw");
            // The see-saw stands at y -2.
            seeSaw.transform.position = new Vector3(0f, -2f);
            var beam = Kit.Go("beam", seeSaw.transform, typeof(SpriteRenderer)).transform;
            Kit.Set(seeSaw, "beam", beam);
            foreach (var (side, x) in new[] { ("left", -3f), ("right", 3f) })
            {
                var platform = Kit.Go(side + "Platform", beam).transform;
                // The platforms are children of the beam at local x ±3 and y 0.2, so they follow
                // the beam when it tilts.
                platform.localPosition = new Vector3(x, 0.2f);
                Kit.Set(seeSaw, side + "Platform", platform);
            }
            var gm = Kit.Add<KsGameManager>("GameManager");
            Kit.Set(gm, "uiManager", ui);
            Kit.Set(gm, "seeSawController", seeSaw);
            var animals = new GameObject[4];
            for (int i = 0; i < animals.Length; i++) animals[i] = Kit.Prefab("Animal" + i, typeof(SpriteRenderer), typeof(KsAnimalController));
            Kit.Set(gm, "animalPrefabs", animals);
            foreach (var (side, x) in new[] { ("left", -2.5f), ("right", 2.5f) })
            {
                var point = Kit.Go(side + "SpawnPoint").transform;
                // The spawn points are placed at x ±2.5 and y -1.8, close to the platforms' x ±3
                // and 0.2 above the see-saw's y of -2.
                point.position = new Vector3(x, -1.8f);
                Kit.Set(gm, side + "SpawnPoint", point);
            }
            // The scene manager is added last.
            Kit.Add<KsSceneManager>("SceneManager");
        }
    }
}
