// Scene "jxq" (jxq*, zig-zag car): a car runs along a zig-zag road of blocks; a tap turns it between left (-x) and forward
// (+z) and the camera follows along the same axis; off the road the run ends. Coins on the road unlock other cars.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Jxq
    {
        public const string Name = "jxq";

        public static void Build()
        {
            var cam = Kit.MainCamera();
            // The camera sits at (4, 8, -6), pitched 45 degrees down and turned -30 degrees about
            // y.
            cam.transform.position = new Vector3(4f, 8f, -6f);
            cam.transform.rotation = Quaternion.Euler(45f, -30f, 0f);
            var camera = cam.gameObject.AddComponent<jxqCameraController>();

            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<jxqGameManager>("GameManager");
            // Score text sits at top centre (0, 480) and coin text to its right at (700, 480).
            Kit.Set(gm, "scoreText", Text("ScoreText", canvas, 0, 480));
            Kit.Set(gm, "coinText", Text("CoinText", canvas, 700, 480));
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "startButton", Kit.Button("StartButton", start.transform, "开始"));
            var carButtons = new Button[3];
            for (int i = 0; i < carButtons.Length; i++)
            {
                carButtons[i] = Kit.Button("CarButton" + i, start.transform, "");
                ((RectTransform)carButtons[i].transform).anchoredPosition = new Vector2(-300 + 300 * i, -300);
            }
            Kit.Set(gm, "carButtons", carButtons);
            Kit.Set(gm, "messageText", Text("MessageText", start.transform, 0, -420));
            var over = Kit.Panel("GameOverPanel", canvas);
            Kit.Set(gm, "gameOverPanel", over);
            Kit.Set(gm, "finalScoreText", Text("FinalScoreText", over.transform, 0, 100));
            Kit.Set(gm, "restartButton", Kit.Button("RestartButton", over.transform, "重新开始"));

            Kit.Add<SgLib.jxqCoinManager>("CoinManager");
            var characters = Kit.Add<jxqCharacterManager>("CharacterManager");
            // `Car0` is free at price 0. `Car1` costs 3 and `Car2` costs 20.
            characters.characters = new[] { Car("Car0", 0, true), Car("Car1", 3, false), Car("Car2", 20, false) };

            // The player starts facing -x, the left direction of the two it turns between.
            Kit.Add<jxqPlayerController>("Player").transform.rotation = Quaternion.LookRotation(Vector3.left);
            var tile = Kit.Prefab("Tile", typeof(MeshRenderer), typeof(BoxCollider));
            Kit.Set(gm, "tilePrefab", tile);
            Kit.Set(gm, "coinPrefab", Kit.Prefab("Coin", typeof(MeshRenderer)));
            Kit.Set(gm, "cameraController", camera);
        }

        /// <summary>
        /// Each car is a prefab carrying a `jxqCharacter` whose `price` and `isFree` come from the
        /// arguments.
        /// </summary>
        static GameObject Car(string name, int price, bool free)
        {
            var car = Kit.Prefab(name, typeof(MeshRenderer), typeof(jxqCharacter));
            var c = car.GetComponent<jxqCharacter>();
            c.price = price;
            c.isFree = free;
            return car;
        }

        /// <summary>
        /// In type positions, such as this return type, `Text` still names `UnityEngine.UI.Text`.
        /// In calls inside the class it names this helper.
        /// </summary>
        static Text Text(string name, Transform parent, float x, float y)
        {
            var t = Kit.Add<Text>(name, parent);
            // Labels do not catch pointer input.
            t.raycastTarget = false;
            ((RectTransform)t.transform).anchoredPosition = new Vector2(x, y);
            return t;
        }
    }
}
