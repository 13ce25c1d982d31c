// Scene "MainMenu" (teltavan*): the colour-path puzzle. teltavanUnifiedUIManager switches in place between the menu
// (play, categories from Resources/teltavanLevels, levels) and the game (the grid of teltavanLevelManager): drag from a
// colour's end to its twin; all pairs joined completes the level, Next goes on, the last level of a group ends it.
using Game;
using MainMenu;
using MyGame;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the MainMenu scene in code; TeltavanMain reuses BuildGame and BuildShared to build
    /// its game and shared UI without the menu.
    /// </summary>
    public static class TeltavanMainMenu
    {
        public const string Name = "MainMenu";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var menuRoot = Kit.Go("MenuUIRoot", canvas);
            // Only the menu panel starts visible; the Play button calls the panel's own
            // OnClickPlay.
            var menu = Kit.Panel("MenuPanel", menuRoot.transform).AddComponent<teltavanMenuPanel>();
            Kit.Button("PlayButton", menu.transform, "Play").onClick.AddListener(menu.OnClickPlay);

            // Hidden creates the panel inactive, so the categories and levels panels start out of
            // view until shown.
            var categories = Hidden<teltavanCategoriesPanel>("CategoriesPanel", menuRoot.transform);
            Kit.Set(categories, "_content", Kit.Go("Content", categories.transform).transform);
            // The item prefab is a Button with a Text child, as built by Item, which the panel
            // gets as its _itemPrefab.
            Kit.Set(categories, "_itemPrefab", Item("CategoryItem"));
            Kit.Button("CategoriesBackButton", categories.transform, "Back").onClick.AddListener(categories.Hide);
            var levels = Hidden<teltavanLevelsPanel>("LevelsPanel", menuRoot.transform);
            Kit.Set(levels, "_titleText", Kit.Add<Text>("TitleText", levels.transform));
            Kit.Set(levels, "_content", Kit.Go("Content", levels.transform).transform);
            Kit.Set(levels, "_itemPrefab", Item("LevelItem"));
            Kit.Button("LevelsBackButton", levels.transform, "Back").onClick.AddListener(levels.Hide);

            // The game and shared UI are built first so that their roots, panels and level manager
            // exist when the unified manager is wired below.
            var game = BuildGame();
            var shared = BuildShared();

            // the unified manager reads its fields in Awake, so they are set before it wakes, as a loaded scene has them
            var unifiedGo = new GameObject("UnifiedUIManager");
            unifiedGo.SetActive(false);
            // Because the object is already inactive, the Awake of a component added to it does
            // not run until the object is activated.
            var unified = unifiedGo.AddComponent<teltavanUnifiedUIManager>();
            Kit.Set(unified, "_menuUIRoot", menuRoot);
            Kit.Set(unified, "_categoriesPanel", categories);
            Kit.Set(unified, "_levelsPanel", levels);
            Kit.Set(unified, "_menuPanel", menu);
            Kit.Set(unified, "_gameUIRoot", game.root);
            Kit.Set(unified, "_gamePlayPanel", game.play);
            Kit.Set(unified, "_levelCompletePanel", game.complete);
            Kit.Set(unified, "_winEffect", game.winEffect);
            Kit.Set(unified, "_levelManager", game.levels);
            Kit.Set(unified, "_sharedUIManager", shared);
            Kit.Set(unified, "_mainCamera", cam);
            // Activation runs the deferred Awake with all eleven fields already set.
            unifiedGo.SetActive(true);
        }

        /// <summary>The game: its own canvas (level text, restart, back; the level-complete panel) and the grid, under one root.</summary>
        public static (GameObject root, teltavanLevelManager levels, teltavanGamePlayPanel play, teltavanLevelCompletePanel complete, GameObject winEffect) BuildGame()
        {
            // A plain root outside the menu canvas; the game canvas and the level manager both go
            // under it, and it is what the unified manager gets as _gameUIRoot.
            var root = new GameObject("GameUIRoot");
            var canvas = Kit.Canvas("GameCanvas").transform;
            // Passing false keeps the canvas's local position, rotation and scale as they are
            // instead of adjusting them to preserve its world placement under the new parent.
            canvas.SetParent(root.transform, false);
            var play = Kit.Go("GamePlayPanel", canvas, typeof(CanvasGroup), typeof(teltavanGamePlayPanel)).GetComponent<teltavanGamePlayPanel>();
            Kit.Set(play, "_levelText", Kit.Add<Text>("LevelText", play.transform));
            Kit.Button("RestartButton", play.transform, "Restart").onClick.AddListener(play.OnClickRestart);
            Kit.Button("GameBackButton", play.transform, "Back").onClick.AddListener(play.OnClickBack);
            // The level-complete panel starts hidden inside the game canvas; its Next button calls
            // OnClickNext.
            var complete = Hidden<teltavanLevelCompletePanel>("LevelCompletePanel", canvas);
            Kit.Add<Text>("Text", complete.transform).text = "Level Complete!";
            Kit.Button("NextButton", complete.transform, "Next").onClick.AddListener(complete.OnClickNext);

            var levels = Kit.Add<teltavanLevelManager>("LevelManager", root.transform);
            var tile = Kit.Prefab("Tile", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(teltavanGridTile));
            // Each tile carries a child PathEnd sprite, wired into the tile's _pathEnd field.
            Kit.Set(tile.GetComponent<teltavanGridTile>(), "_pathEnd", Kit.Go("PathEnd", tile.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
            Kit.Set(levels, "_tilePrefab", tile.GetComponent<teltavanGridTile>());
            var join = Kit.Prefab("Join", typeof(teltavanTileJoin));
            // The join prefab gets a child Line sprite; only the join component is passed to the
            // level manager.
            Kit.Go("Line", join.transform, typeof(SpriteRenderer));
            Kit.Set(levels, "_joinPrefab", join.GetComponent<teltavanTileJoin>());
            // The tuple's order is root, levels, play, complete, winEffect; the win effect is a
            // prefab, not an object placed in the scene.
            return (root, levels, play, complete, Kit.Prefab("WinEffect", typeof(ParticleSystem)));
        }

        /// <summary>The shared UI (loading and pop-up panels) and the game manager, kept across scenes as their singletons are.</summary>
        public static teltavanSharedUIManager BuildShared()
        {
            // The shared manager sits on its own SharedCanvas, and the loading and pop-up panels
            // are made as its children.
            var shared = Kit.Canvas("SharedCanvas").gameObject.AddComponent<teltavanSharedUIManager>();
            var loading = Hidden<teltavanLoadingPanel>("LoadingPanel", shared.transform);
            Kit.Add<Text>("Text", loading.transform).text = "Loading...";
            var popUp = Hidden<teltavanPopUpPanel>("PopUpPanel", shared.transform);
            Kit.Set(popUp, "_titleText", Kit.Add<Text>("TitleText", popUp.transform));
            Kit.Set(popUp, "_messageText", Kit.Add<Text>("MessageText", popUp.transform));
            Kit.Button("OkButton", popUp.transform, "OK").onClick.AddListener(popUp.OnClickOk);
            Kit.Set(shared, "_loadingPanel", loading);
            Kit.Set(shared, "_popUpPanel", popUp);
            // The game and audio managers are separate top-level objects; only the shared manager
            // is returned to the caller.
            Kit.Add<teltavanGameManager>("GameManager");
            Kit.Add<teltavanAudioManager>("AudioManager");
            return shared;
        }

        /// <summary>
        /// The panel is deactivated before T is added, so T's Awake and OnEnable wait until the
        /// panel is first shown.
        /// </summary>
        static T Hidden<T>(string name, Transform parent) where T : Component
        {
            var panel = Kit.Panel(name, parent);
            panel.SetActive(false);
            return panel.AddComponent<T>();
        }

        static Button Item(string name)
        {
            var item = Kit.Prefab(name, typeof(RectTransform), typeof(Image), typeof(Button));
            Kit.Go("Text", item.transform, typeof(RectTransform), typeof(Text));
            return item.GetComponent<Button>();
        }
    }
}
