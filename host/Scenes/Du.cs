// Scene "Du" (Du*): pick an eye, start; fruit falls into the centre, and four buttons set the centre's fruit to match it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    /// <summary>
    /// Builds the Du scene. Eye, start and exit buttons call game manager methods through onClick.
    /// Four fruit buttons set the centre area's fruit, and a fruit spawner at the top uses UI
    /// prefabs.
    /// </summary>
    public static class Du
    {
        public const string Name = "Du";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<DuGameManager>("GameManager");
            gm.selectPanel = Kit.Panel("selectPanel", canvas);
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.gamePanel = Kit.Panel("gamePanel", canvas);
            // These buttons are not stored in any field; their only link to the game manager is
            // the listener added here.
            Kit.Button("leftEyeButton", gm.selectPanel.transform, "左眼").onClick.AddListener(gm.SelectLeftEye);
            Kit.Button("rightEyeButton", gm.selectPanel.transform, "右眼").onClick.AddListener(gm.SelectRightEye);
            Kit.Button("startButton", gm.startPanel.transform, "开始游戏").onClick.AddListener(gm.StartGame);
            var exit = Kit.Button("exitButton", gm.gamePanel.transform, "退出");
            exit.onClick.AddListener(gm.ExitGame);
            ((RectTransform)exit.transform).anchoredPosition = new Vector2(-850, 480);

            // the centre: the fruit the falling ones are matched against, and a fruit button below it for each of the four
            var center = Kit.Go("centerArea", gm.gamePanel.transform, typeof(Image), typeof(BoxCollider2D), typeof(DuCenterArea));
            // The centre's collider is 200 by 200, twice each side of the 100 by 100 fruit
            // collider below.
            center.GetComponent<BoxCollider2D>().size = new Vector2(200f, 200f);
            var area = center.GetComponent<DuCenterArea>();
            for (int i = 0; i < 4; i++)
            {
                // Copying i into a local gives each lambda its own value. A lambda capturing the
                // for-loop variable directly would see its final value, 4, on every button.
                int fruit = i;
                var b = Kit.Button("fruitButton" + i, gm.gamePanel.transform);
                ((RectTransform)b.transform).anchoredPosition = new Vector2(-300 + 200 * i, -400);
                b.onClick.AddListener(() => area.SetFruit(fruit));
            }

            // The spawner is a child of the game panel, placed at y 450 near its top.
            var spawner = Kit.Add<DuFruitSpawner>("FruitSpawner", gm.gamePanel.transform);
            ((RectTransform)spawner.transform).anchoredPosition = new Vector2(0, 450);
            // The spawner gets the Canvas component from the canvas transform built at the start
            // of this method.
            spawner.gameCanvas = canvas.GetComponent<Canvas>();
            spawner.comboText = Kit.Add<Text>("comboText", gm.gamePanel.transform);
            ((RectTransform)spawner.comboText.transform).anchoredPosition = new Vector2(300, 0);
            // The fruit is a UI element (RectTransform and Image) that also carries a 100 by 100
            // trigger collider and a kinematic body.
            var fruitPrefab = Kit.Prefab("Fruit", typeof(RectTransform), typeof(Image), typeof(DuFruitController), typeof(BoxCollider2D), typeof(Rigidbody2D));
            fruitPrefab.GetComponent<BoxCollider2D>().isTrigger = true;
            fruitPrefab.GetComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
            fruitPrefab.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            spawner.fruitPrefab = fruitPrefab;
            spawner.correctEffectPrefab = Kit.Prefab("CorrectEffect", typeof(RectTransform), typeof(Image));
            spawner.wrongEffectPrefab = Kit.Prefab("WrongEffect", typeof(RectTransform), typeof(Image));
            // Each colour gets four sprites, indices 0 to 3, the same range the four fruit buttons
            // pass to SetFruit.
            gm.redFruits = Fruits("red");
            gm.blueFruits = Fruits("blue");
        }

        /// <summary>
        /// Returns four sprites from Sprite.Blank, named by colour and index; for example, "red"
        /// gives redFruit0 through redFruit3.
        /// </summary>
        static Sprite[] Fruits(string colour)
        {
            var s = new Sprite[4];
            for (int i = 0; i < 4; i++) s[i] = Sprite.Blank(colour + "Fruit" + i);
            return s;
        }
    }
}
