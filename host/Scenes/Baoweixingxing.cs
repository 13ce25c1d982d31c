// Scene "baoweixingxing" (bwxx*): defend the planet. The rocket circles the planet (arrow keys or the held on-screen buttons);
// its shield stops the enemies that fly in from all sides, a pickup on the orbit makes the shield bigger for a while;
// an enemy that reaches the planet ends the game.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Baoweixingxing
    {
        public const string Name = "baoweixingxing";

        public static void Build()
        {
            var game = Kit.Add<bwxxGame>("Game");
            // The camera controller sits on the main camera itself.
            game.cameraController = Kit.MainCamera(6f).gameObject.AddComponent<bwxxCameraController>();
            var scenes = Kit.Add<bwxxSceneManager>("SceneManager");

            var planet = Kit.Go("Planet", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(bwxxPlanet));
            // The planet is 1.2 units in radius, against 0.8 for the rocket and 0.3 for enemies
            // and pickups.
            planet.GetComponent<CircleCollider2D>().radius = 1.2f;
            planet.GetComponent<bwxxPlanet>().sr = planet.GetComponent<SpriteRenderer>();

            var rocket = Kit.Go("Rocket", null, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D), typeof(bwxxRocket));
            rocket.tag = "Player";
            rocket.GetComponent<CircleCollider2D>().isTrigger = true;
            rocket.GetComponent<CircleCollider2D>().radius = 0.8f;
            // The body is kinematic, so gravity never pulls the rocket off its orbit; its script
            // moves it.
            rocket.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            // The shield is a child of the rocket, so it follows it around the orbit.
            var shield = Kit.Go("Shield", rocket.transform, typeof(SpriteRenderer), typeof(bwxxShipShield)).GetComponent<bwxxShipShield>();
            shield.tag = "Shield";
            shield.rotateSpeed = 180f;
            shield.sr = shield.GetComponent<SpriteRenderer>();
            var ship = rocket.GetComponent<bwxxRocket>();
            ship.planet = planet.transform;
            ship.shield = shield;

            var enemies = Kit.Add<bwxxEnemySpawner>("EnemySpawner");
            enemies.planet = planet.transform;
            enemies.enemyPrefab = Flyer("Enemy");
            var pickups = Kit.Add<bwxxPickupSpawner>("PickupSpawner");
            pickups.planet = planet.transform;
            pickups.pickupPrefab = Flyer("Pickup");
            var audio = Kit.Add<bwxxAudioManager>("AudioManager");
            audio.audioSource = audio.gameObject.AddComponent<AudioSource>();

            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<bwxxUI>("UI", canvas);
            ui.startPanel = Kit.Panel("startPanel", canvas);
            Kit.Add<Text>("titleText", ui.startPanel.transform).text = "保卫星星";
            // The start and end buttons get their listeners here rather than through UI fields.
            Kit.Button("StartButton", ui.startPanel.transform, "开始").onClick.AddListener(game.StartGame);
            ui.gamePanel = Kit.Panel("gamePanel", canvas);
            ui.scoreText = Kit.Add<Text>("scoreText", ui.gamePanel.transform);
            // While held, a button steers: pointer down sets true and pointer up sets false. A
            // scripted click holds for one frame; the "down" and "up" verbs hold longer.
            Hold(Kit.Button("LeftButton", ui.gamePanel.transform, "左"), ship.SetLeft);
            Hold(Kit.Button("RightButton", ui.gamePanel.transform, "右"), ship.SetRight);
            ui.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            Kit.Add<Text>("gameOverText", ui.gameOverPanel.transform).text = "星球被击中了";
            ui.finalScoreText = Kit.Add<Text>("finalScoreText", ui.gameOverPanel.transform);
            ui.bestScoreText = Kit.Add<Text>("bestScoreText", ui.gameOverPanel.transform);
            Kit.Button("RestartButton", ui.gameOverPanel.transform, "再来一次").onClick.AddListener(scenes.ReloadCurrentScene);
            Kit.Button("HomeButton", ui.gameOverPanel.transform, "返回主页").onClick.AddListener(scenes.ReturnToMainScene);
        }

        // an enemy or a pickup: a small trigger on a kinematic body, moved by its spawner or left in place
        static GameObject Flyer(string tag)
        {
            var go = Kit.Prefab(tag, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
            // The template's name doubles as its tag, so enemies are tagged "Enemy" and pickups
            // "Pickup".
            go.tag = tag;
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.GetComponent<CircleCollider2D>().radius = 0.3f;
            go.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            return go;
        }

        // a button held down: pointer down presses, pointer up releases
        static void Hold(Button button, System.Action<bool> set)
        {
            var trigger = button.gameObject.AddComponent<EventTrigger>();
            // Each listener captures its own pressed value, since the foreach variable is new on
            // every pass.
            foreach (var (id, pressed) in new[] { (EventTriggerType.PointerDown, true), (EventTriggerType.PointerUp, false) })
            {
                var entry = new EventTrigger.Entry { eventID = id };
                entry.callback.AddListener(_ => set(pressed));
                trigger.triggers.Add(entry);
            }
        }
    }
}
