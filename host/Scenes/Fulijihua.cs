// Scene "fulijihua" (BalloonPuzzle2D, telvevan*): balloons carry a cube or a sphere through the wind; a tap pops a balloon.
// Reaching the ending line wins; a blade, or the ground under a load that sank, loses. Screens are children of the UI system.
using System.Linq;
using BalloonPuzzle2D;
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Fulijihua
    {
        public const string Name = "fulijihua";

        public static void Build()
        {
            Kit.MainCamera();
            // The gameplay data is one instance shared by the game manager and the game control.
            var data = ScriptableObject.CreateInstance<telvevanGameplayData>();
            var contents = ScriptableObject.CreateInstance<telvevanContents>();
            // Index 0 is the cube level and index 1 the sphere level, matching StartGame(0) and
            // StartGame(1) below.
            contents.m_Levels = new[] { CubeLevel(), SphereLevel() };
            var gm = Kit.Add<telvevanGameManager>("GameManager");
            Kit.Set(gm, "m_GameplayData", data);
            Kit.Set(gm, "m_Contents", contents);
            Kit.Set(Kit.Add<telvevanGameControl>("GameControl"), "m_GameplayData", data);
            var scenes = Kit.Add<telvevanSceneManager>("SceneManager");

            // Every screen is created under the UI system's own transform.
            var ui = Kit.Add<telvevanUISystem>("UISystem", Kit.Canvas().transform).transform;
            var menu = Screen("telvevanMainMenu", ui);
            Kit.Button("Level1Button", menu, "第1关").onClick.AddListener(() => gm.StartGame(0));
            Kit.Button("Level2Button", menu, "第2关").onClick.AddListener(() => gm.StartGame(1));
            Kit.Button("ExitButton", menu, "退出").onClick.AddListener(scenes.ReturnToMainScene);
            var game = Screen("fljhgame-ui", ui);
            Kit.Add<Text>("HintText", game).text = "点击气球让它破裂";
            Kit.Button("RestartButton", game, "重来").onClick.AddListener(gm.RestartLevel);
            var win = Screen("fljhwin-ui", ui);
            Kit.Add<Text>("WinText", win).text = "过关！";
            Kit.Button("NextButton", win, "下一关").onClick.AddListener(gm.ContinueNextLevel);
            Kit.Button("WinMenuButton", win, "主菜单").onClick.AddListener(gm.ShowMainMenu);
            var lose = Screen("fljhlose-ui", ui);
            Kit.Add<Text>("LoseText", lose).text = "失败了";
            Kit.Button("RetryButton", lose, "再试一次").onClick.AddListener(gm.RestartLevel);
            Kit.Button("LoseMenuButton", lose, "主菜单").onClick.AddListener(gm.ShowMainMenu);

            var sounds = Kit.Add<telvevanSoundGallery>("SoundGallery");
            // Each clip holds 44100 samples, one channel at 44100 Hz, so each lasts one second
            // with no sample data set.
            sounds.sounds = new[] { "bj17", "button", "爆炸音效", "rewarded", "游戏结束蜂鸣声" }.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToArray();
        }

        /// <summary>
        /// Screen makes a panel and deactivates it, so all four screens start hidden.
        /// </summary>
        static Transform Screen(string name, Transform ui)
        {
            var screen = Kit.Panel(name, ui);
            screen.SetActive(false);
            return screen.transform;
        }

        // the cube hovers on two balloons and the wind takes it right, into the blade unless one balloon is popped in time
        static telvevanLevel CubeLevel()
        {
            // The ending line is centred at y = -2 and spans -4 to 0. The cube starts at (-6,
            // 1.5), and the blade's 1 x 3 box covers x from 4.5 to 5.5 and y from 2 to 5.
            var root = LevelRoot("CubeLevel", -2f);
            Load(root, "Cube", typeof(BoxCollider2D), typeof(telvevanCube), 1.5f);
            var blade = Kit.Go("Blade", root, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(telvevanBladeRotate));
            blade.transform.localPosition = new Vector3(5f, 3.5f);
            blade.GetComponent<BoxCollider2D>().size = new Vector2(1f, 3f);
            return Level(root);
        }

        // the sphere hovers on two balloons and the wind takes it straight to the line
        static telvevanLevel SphereLevel()
        {
            // The sphere starts at y = 0, level with the line's centre, and the line spans y from
            // -2 to 2.
            var root = LevelRoot("SphereLevel", 0f);
            Load(root, "Sphere", typeof(CircleCollider2D), typeof(telvevanSphere), 0f);
            return Level(root);
        }

        static Transform LevelRoot(string name, float lineY)
        {
            // The level root is made with Kit.Prefab, and every part below hangs under it.
            var root = Kit.Prefab(name).transform;
            var ground = Kit.Go("Ground", root, typeof(SpriteRenderer), typeof(BoxCollider2D));
            ground.tag = "Ground";
            // The ground is 20 x 1 at y = -4.5, so its top face is at y = -4.
            ground.transform.localPosition = new Vector3(0f, -4.5f);
            ground.GetComponent<BoxCollider2D>().size = new Vector2(20f, 1f);
            var wind = Kit.Go("WindZone", root, typeof(BoxCollider2D), typeof(telvevanWindZone)).GetComponent<BoxCollider2D>();
            wind.isTrigger = true;
            // The wind trigger is centred on the root and covers x from -9 to 9 and y from -5 to
            // 5, which holds the start at x = -6 and the line at x = 6.5.
            wind.size = new Vector2(18f, 10f);
            var line = Kit.Go("EndingLine", root, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(telvevanEndingLine)).GetComponent<BoxCollider2D>();
            line.isTrigger = true;
            // The line's 2 x 4 box spans x from 5.5 to 7.5 around the given height.
            line.transform.localPosition = new Vector3(6.5f, lineY);
            line.size = new Vector2(2f, 4f);
            return root;
        }

        // the load: a body that the balloons, its children, hold up
        static GameObject Load(Transform root, string name, System.Type collider, System.Type script, float y)
        {
            var load = Kit.Go(name, root, typeof(SpriteRenderer), collider, typeof(Rigidbody2D), script);
            load.tag = "Player";
            load.transform.localPosition = new Vector3(-6f, y);
            var body = load.GetComponent<Rigidbody2D>();
            // Damping of 2 slows the drift, and the frozen rotation keeps the load upright.
            body.linearDamping = 2f;
            body.freezeRotation = true;
            for (int i = 0; i < 2; i++)
            {
                var balloon = Kit.Go("Balloon" + (i + 1), load.transform, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(telvevanBalloon));
                balloon.tag = "Balloon";
                // The balloons sit 1.5 above the load at x = ±0.4; at radius 0.4 their centres are
                // 0.8 apart, so they just touch.
                balloon.transform.localPosition = new Vector3(i == 0 ? -0.4f : 0.4f, 1.5f);
                balloon.GetComponent<CircleCollider2D>().radius = 0.4f;
                // The two balloons' lifts of 4.905 sum to 9.81.
                balloon.GetComponent<telvevanBalloon>().m_Lift = 4.905f;
            }
            return load;
        }

        static telvevanLevel Level(Transform root)
        {
            var level = ScriptableObject.CreateInstance<telvevanLevel>();
            // The level only wraps the root as its prefab.
            level.m_LevelPrefab = root.gameObject;
            return level;
        }
    }
}
