// Scene "qmpt" (BallPuzzlePlatformer2D): pick a level, roll the ball over the platforms to the goal; a ball that falls
// to the ground explodes and the round is lost. Screens are children of the UI system, shown by name.
using System.Linq;
using BallPuzzlePlatformer2D;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Qmpt
    {
        public const string Name = "qmpt";

        public static void Build()
        {
            Kit.MainCamera();
            // This one gameplay data asset is given to the main menu, the win and lose screens and
            // the game control, so all of them share the same instance.
            var data = ScriptableObject.CreateInstance<qmptGameplayData>();
            var contents = ScriptableObject.CreateInstance<qmptContents>();
            // Levels are indexed from 0. The menu's buttons pass 0 and 1, which pick Level1 and
            // Level2 in this array.
            contents.m_Levels = new[] { Level1(), Level2() };

            var canvas = Kit.Canvas().transform;
            // Each screen is made as a child of this UI system object. Screen creates it inactive,
            // and the names "game-ui", "win-ui" and "lose-ui" are the ones the screens are shown
            // by.
            var ui = Kit.Add<qmptUISystem>("UISystem", canvas).transform;
            var menu = Screen("MainMenu", ui).AddComponent<qmptMainMenuUI>();
            Kit.Set(menu, "m_GameplayData", data);
            // Each lambda captures menu and a fixed index, so "第1关" calls BtnLevel(0) and "第2关"
            // calls BtnLevel(1).
            Kit.Button("LevelButton1", menu.transform, "第1关").onClick.AddListener(() => menu.BtnLevel(0));
            Kit.Button("LevelButton2", menu.transform, "第2关").onClick.AddListener(() => menu.BtnLevel(1));
            Kit.Button("ExitButton", menu.transform, "退出").onClick.AddListener(menu.BtnExit);
            // The game screen holds only a hint text and gets no component of its own.
            Kit.Add<Text>("HintText", Screen("game-ui", ui).transform).text = "方向键滚动，空格跳跃";
            var win = Screen("win-ui", ui).AddComponent<qmptWinUI>();
            Kit.Set(win, "m_GameplayData", data);
            Kit.Set(win, "m_Contents", contents);
            Kit.Add<Text>("WinText", win.transform).text = "过关！";
            Kit.Button("ContinueButton", win.transform, "下一关").onClick.AddListener(win.Continue);
            Kit.Button("MenuButton", win.transform, "主菜单").onClick.AddListener(win.BtnBackToMenu);
            var lose = Screen("lose-ui", ui).AddComponent<qmptLoseUI>();
            Kit.Set(lose, "m_GameplayData", data);
            Kit.Add<Text>("LoseText", lose.transform).text = "小球落地了";
            Kit.Button("RestartButton", lose.transform, "重新开始").onClick.AddListener(lose.BtnRestart);
            Kit.Button("BackButton", lose.transform, "主菜单").onClick.AddListener(lose.BtnExit);

            // The game control gets the same data and contents assets that the win screen got
            // above.
            var control = Kit.Add<qmptGameControl>("GameControl");
            Kit.Set(control, "m_GameplayData", data);
            Kit.Set(control, "m_Contents", contents);
            // The ball is a template, not a live object; it carries the player, sphere and
            // falling-speed components together on one object.
            var ball = Kit.Prefab("Ball", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(qmptPlayer), typeof(qmptSphere), typeof(sgdBallFallingSpeed));
            // The "Player" tag is set on the template, so it is part of the template before the
            // game control receives it.
            ball.tag = "Player";
            control.m_PlayerPrefab = ball;

            Kit.Add<qmptDataStorage>("DataStorage");
            var sounds = Kit.Add<qmptSoundGallery>("SoundGallery");
            // Four silent clips, named win, lose, explosion and jump in that order. Each has 44100
            // samples on one channel at 44100 Hz, so each lasts one second.
            sounds.sounds = new[] { "win", "lose", "explosion", "jump" }.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray();
        }

        /// <summary>
        /// Screen makes a panel under the UI system and deactivates it at once, so every screen
        /// made here starts hidden.
        /// </summary>
        static GameObject Screen(string name, Transform ui)
        {
            var screen = Kit.Panel(name, ui);
            screen.SetActive(false);
            return screen;
        }

        // a ledge, a speed power-up, a gap to jump, the goal beyond it
        static qmptLevel Level1()
        {
            // Platform spans x -7 to 1 (centre -3, width 8) and Platform2 spans 3 to 7 (centre 5,
            // width 4). That leaves a 2-unit gap from 1 to 3, with the goal at x 6 on the far
            // platform.
            var level = LevelRoot("Level1", out var root);
            Block(root, "Platform", -3f, -1f, 8f);
            Block(root, "Platform2", 5f, -1f, 4f);
            Goal(root, 6f);
            var speed = Kit.Go("SpeedUp", root, typeof(BoxCollider2D), typeof(qmptPowerUp));
            speed.transform.localPosition = new Vector3(-3f, -0.25f);
            // The speed power-up is a trigger at y -0.25, half a unit above the platform's top at
            // -0.75 (-1 plus half of 0.5).
            speed.GetComponent<BoxCollider2D>().isTrigger = true;
            speed.GetComponent<qmptPowerUp>().powerUpType = PowerUpType.Speed;
            return level;
        }

        // a swinging platform over the gap, a spinner above it
        static qmptLevel Level2()
        {
            // Platform spans x -7 to -1 and Platform2 spans 4 to 7. The 2-wide swinging block at
            // 1.5 sits in the 5-unit gap between them.
            var level = LevelRoot("Level2", out var root);
            Block(root, "Platform", -4f, -1f, 6f);
            var swing = Block(root, "SwingPlatform", 1.5f, -1f, 2f).AddComponent<qmptSwingLinear>();
            // The swing gets the x axis as its axis and a radius of 1.5, measured from its
            // starting x of 1.5.
            swing.m_Axis = Vector3.right;
            swing.m_Radius = 1.5f;
            Block(root, "Platform2", 5.5f, -1f, 3f);
            Goal(root, 6f);
            var spinner = Kit.Go("Spinner", root, typeof(SpriteRenderer), typeof(qmptSpin));
            spinner.transform.localPosition = new Vector3(1.5f, 2.5f);
            // The spin vector has only a z part, which is the axis a flat 2D sprite turns about.
            spinner.GetComponent<qmptSpin>().m_SpinDirection = new Vector3(0f, 0f, 180f);
            return level;
        }

        static qmptLevel LevelRoot(string name, out Transform root)
        {
            // The level root is a template object; the level asset only holds a reference to it
            // through m_LevelPrefab.
            root = Kit.Prefab(name).transform;
            // PlayerStart at x -6 lies over the first platform in both levels, since each of them
            // spans x -7 onward.
            Kit.Go("PlayerStart", root).transform.localPosition = new Vector3(-6f, 0f);
            // The ground is 20 wide at y -4.5, spanning x -10 to 10 below every platform. Its
            // "Ground" tag marks the surface a falling ball lands on.
            var ground = Block(root, "Ground", 0f, -4.5f, 20f);
            ground.tag = "Ground";
            var level = ScriptableObject.CreateInstance<qmptLevel>();
            level.m_LevelPrefab = root.gameObject;
            return level;
        }

        /// <summary>
        /// Block centres a box on (x, y) with the given width and a fixed height of 0.5; for
        /// example, width 8 at x -3 covers -7 to 1.
        /// </summary>
        static GameObject Block(Transform root, string name, float x, float y, float width)
        {
            var go = Kit.Go(name, root, typeof(SpriteRenderer), typeof(BoxCollider2D));
            go.transform.localPosition = new Vector3(x, y);
            go.GetComponent<BoxCollider2D>().size = new Vector2(width, 0.5f);
            return go;
        }

        static void Goal(Transform root, float x)
        {
            var goal = Kit.Go("Goal", root, typeof(SpriteRenderer), typeof(BoxCollider2D));
            // The goal is tagged "Finish" and made a trigger, so it is detected by overlap rather
            // than acting as a solid surface.
            goal.tag = "Finish";
            goal.transform.localPosition = new Vector3(x, -0.25f);
            goal.GetComponent<BoxCollider2D>().isTrigger = true;
        }
    }
}
