// Scene "Ls" (LsGameManager): submarine hunt; a ship on the surface drops depth charges on submarines that fire missiles up.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ls
    {
        public const string Name = "Ls";

        /// <summary>
        /// Build creates the scene's objects and wires their references. The game manager holds the
        /// three panels and the score text. The ship gets its buttons and its depth-charge prefab.
        /// The UI manager reads the same score text and the player's transform. The spawner gets
        /// the three submarine prefabs.
        /// </summary>
        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<LsGameManager>("GameManager");
            // The panels are children of the canvas. The start and restart buttons sit inside
            // their panels, so each button shows and hides with its parent.
            gm.startPanel = Kit.Panel("startPanel", canvas);
            gm.gamePanel = Kit.Panel("gamePanel", canvas);
            gm.gameOverPanel = Kit.Panel("gameOverPanel", canvas);
            gm.startButton = Kit.Button("startButton", gm.startPanel.transform, "开始游戏");
            gm.restartButton = Kit.Button("restartButton", gm.gameOverPanel.transform, "重新开始");
            gm.scoreText = Kit.Add<Text>("scoreText", gm.gamePanel.transform);

            // The parent is null, so the ship sits at the scene root in world space rather than
            // under the canvas; it starts 3 units above the origin.
            var player = Kit.Go("Player", null, typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(LsPlayer));
            player.tag = "Player";
            player.transform.position = new Vector3(0, 3f);
            // A kinematic body ignores gravity and forces, so the ship stays on the surface line
            // and moves only when code moves it.
            player.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var ship = player.GetComponent<LsPlayer>();
            // These three buttons are children of gamePanel, so they are only visible while that
            // panel is active.
            ship.leftButton = Kit.Button("leftButton", gm.gamePanel.transform, "左");
            ship.rightButton = Kit.Button("rightButton", gm.gamePanel.transform, "右");
            ship.fireButton = Kit.Button("fireButton", gm.gamePanel.transform, "投弹");
            // The drop point is 0.5 below the ship's centre in its local space; with the ship
            // unrotated and unscaled at y 3, charges start at y 2.5.
            ship.firePoint = FirePoint(player, -0.5f);
            // No bodyType is set here, unlike the ship, missile and submarines, which are made
            // kinematic. The collider is a trigger with radius 0.25, so it reports overlaps rather
            // than bouncing.
            var charge = Kit.Prefab("DepthCharge", typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
            charge.tag = "Pin";
            charge.GetComponent<CircleCollider2D>().isTrigger = true;
            charge.GetComponent<CircleCollider2D>().radius = 0.25f;
            ship.depthChargePrefab = charge;

            var ui = Kit.Add<LsUIManager>("UIManager", canvas);
            ui.livesContainer = Kit.Go("livesContainer", canvas).transform;
            ui.bombsContainer = Kit.Go("bombsContainer", canvas).transform;
            ui.heartPrefab = Kit.Prefab("Heart", typeof(RectTransform), typeof(Image));
            ui.bombIconPrefab = Kit.Prefab("BombIcon", typeof(RectTransform), typeof(Image));
            // ui.scoreText is the same Text instance as gm.scoreText, so both managers write to
            // one label.
            ui.playerTransform = player.transform;
            ui.scoreText = gm.scoreText;
            ui.mainCanvas = canvas.GetComponent<Canvas>();
            ui.canvasScaler = canvas.GetComponent<CanvasScaler>();

            // One missile prefab is shared by all three submarine kinds. It is a kinematic
            // trigger, 0.2 by 0.6, tagged "zhangai".
            var missile = Kit.Prefab("Missile", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(LsMissile));
            missile.tag = "zhangai";
            missile.GetComponent<BoxCollider2D>().isTrigger = true;
            missile.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.5f);
            missile.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            // three kinds: the array index is the type (100, 200, 300 points)
            var subs = new GameObject[3];
            // Pass i makes prefab "Submarine" + (i + 1) and stores it in slot i. Each gets the
            // shared missile and a fire point 0.5 above its centre, the opposite side from the
            // ship's.
            for (int i = 0; i < 3; i++)
            {
                subs[i] = Kit.Prefab("Submarine" + (i + 1), typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(LsSubmarine));
                subs[i].GetComponent<BoxCollider2D>().isTrigger = true;
                subs[i].GetComponent<BoxCollider2D>().size = new Vector2(1.6f, 0.6f);
                subs[i].GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
                subs[i].GetComponent<LsSubmarine>().missilePrefab = missile;
                subs[i].GetComponent<LsSubmarine>().firePoint = FirePoint(subs[i], 0.5f);
            }
            Kit.Add<LsSubmarineSpawner>("SubmarineSpawner").submarinePrefabs = subs;
            Kit.Add<LsAudioManager>("AudioManager");
        }

        /// <summary>
        /// FirePoint adds a child named "FirePoint" at local (0, y) and returns its transform, so
        /// the point moves and turns with its owner. A negative y is below the owner, a positive y
        /// above.
        /// </summary>
        static Transform FirePoint(GameObject owner, float y)
        {
            var point = Kit.Go("FirePoint", owner.transform).transform;
            point.localPosition = new Vector3(0, y);
            return point;
        }
    }
}
