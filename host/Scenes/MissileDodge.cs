// Scene "MissileDodge" (CameraBehaviour): a plane flies on by itself and turns with A/D, the arrows or a joystick;
// homing missiles keep coming, a hit breaks the plane apart and the game-over panel restarts it.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class MissileDodge
    {
        public const string Name = "MissileDodge";

        public static void Build()
        {
            // The camera is kept because the plane gets a reference to it and it also carries the
            // CameraBehaviour added below.
            var cam = Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // One joystick button, 200 by 200 at (-700, -350), is shared by the tester and the
            // plane.
            var joystick = Kit.Button("JoystickButton", canvas);
            var stick = (RectTransform)joystick.transform;
            stick.anchoredPosition = new Vector2(-700, -350);
            stick.sizeDelta = new Vector2(200, 200);
            var tester = Kit.Add<JoystickTester>("JoystickTester", canvas);
            tester.joystickButton = joystick;
            tester.debugText = Kit.Add<Text>("debugText", canvas);
            // This panel is passed as "canvas" to both the plane and the camera behaviour.
            var gameOver = Kit.Panel("GameOverPanel", canvas);
            Kit.Add<Text>("GameOverText", gameOver.transform).text = "游戏结束";
            var restart = Kit.Button("RestartButton", gameOver.transform, "重新开始");

            // The root sits at the scene root with a body that keeps its default type. Its gravity
            // scale is 0, so it does not fall and moves only under the plane's own code.
            var root = Kit.Go("Plane", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(PlaneBehaviour));
            root.GetComponent<Rigidbody2D>().gravityScale = 0f;
            root.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
            var plane = root.GetComponent<PlaneBehaviour>();
            plane.cam = cam;
            // The sprite child at the root's origin is the transform the camera follows, not the
            // root.
            plane.plane = Point(root, "PlaneSprite", 0, 0, typeof(SpriteRenderer));
            // The left, right and forward markers sit one unit out on local x and y, so they turn
            // with the plane.
            plane.leftPoint = Point(root, "LeftPoint", -1, 0);
            plane.rightPoint = Point(root, "RightPoint", 1, 0);
            plane.forwardPoint = Point(root, "ForwardPoint", 0, 1);
            plane.canvas = gameOver;
            plane.restartButton = restart;
            plane.joystickButton = joystick;
            // the broken plane: two halves that the missile's blast pushes apart
            var broken = Kit.Prefab("BrokenPlane");
            foreach (var (name, x) in new[] { ("LeftHalf", -0.3f), ("RightHalf", 0.3f) })
                Point(broken, name, x, 0, typeof(SpriteRenderer), typeof(Rigidbody2D)).GetComponent<Rigidbody2D>().gravityScale = 0f;
            // The plane holds the broken-plane prefab; its two halves have zero-gravity bodies,
            // 0.3 either side of centre.
            plane.brokenPlane = broken;

            var follow = cam.gameObject.AddComponent<CameraBehaviour>();
            follow.target = plane.plane;
            follow.canvas = gameOver;
            // The missile prefab is a kinematic trigger, 0.2 by 0.6, and it goes to the camera
            // behaviour, not to the plane.
            var missile = Kit.Prefab("Missile", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(MissileBehaviour));
            missile.GetComponent<BoxCollider2D>().isTrigger = true;
            missile.GetComponent<BoxCollider2D>().size = new Vector2(0.2f, 0.6f);
            missile.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            follow.missilePrefab = missile;
        }

        /// <summary>
        /// Point adds a named child with the given components at local (x, y) and returns its
        /// transform. With no components given, it is an empty marker.
        /// </summary>
        static Transform Point(GameObject owner, string name, float x, float y, params System.Type[] components)
        {
            var point = Kit.Go(name, owner.transform, components).transform;
            point.localPosition = new Vector3(x, y);
            return point;
        }
    }
}
