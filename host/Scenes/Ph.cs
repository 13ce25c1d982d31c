// Scene "ph" (ph*, hill-climb bike): a bike on two motor wheels drives over hills that are made ahead of it as it goes;
// the distance shows; the bike's body touching the ground is a crash, which ends the run with the final distance.
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Ph
    {
        public const string Name = "ph";

        public static void Build()
        {
            Kit.MainCamera(10f);
            var canvas = Kit.Canvas().transform;
            var gm = Kit.Add<phGameManager>("GameManager");
            gm.gameObject.AddComponent<AudioSource>();
            var start = Kit.Panel("StartPanel", canvas);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "startButton", Kit.Button("StartButton", start.transform, "开始"));
            var play = Kit.Panel("GameplayPanel", canvas);
            play.GetComponent<Image>().raycastTarget = false;
            Kit.Set(gm, "gameplayPanel", play);
            Kit.Set(gm, "gameplayRestartButton", Kit.Button("RestartButton", play.transform, "重来"));
            var over = Kit.Panel("GameOverPanel", canvas);
            Kit.Set(gm, "gameOverPanel", over);
            Kit.Set(gm, "finalScoreText", Kit.Add<Text>("FinalScoreText", over.transform));
            Kit.Set(gm, "restartButton", Kit.Button("RestartButton", over.transform, "再来一次"));

            var ui = Kit.Add<phUIManager>("UIManager", canvas);
            Kit.Set(ui, "distanceText", Kit.Add<Text>("DistanceText", play.transform));
            var air = Kit.Add<Text>("AirText", play.transform);
            air.text = "腾空!";
            air.gameObject.SetActive(false);
            Kit.Set(ui, "airText", air.gameObject);
            var score = Kit.Add<phScoreTracker>("ScoreTracker");

            // the bike: a body box between two wheels; each wheel a solid circle on a motor joint and a trigger just around it
            var bike = Kit.Go("Bike", null, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(phWheelsController), typeof(phBikeDriver));
            bike.tag = "Player";
            bike.transform.position = new Vector3(0f, 2f);
            var body = bike.GetComponent<Rigidbody2D>();
            body.freezeRotation = true;
            var box = bike.GetComponent<BoxCollider2D>();
            box.size = new Vector2(1.2f, 0.6f);
            box.offset = new Vector2(0f, -0.3f);
            foreach (var (name, x, wheel) in new[] { ("BackWheel", -0.8f, phWheel.Back), ("ForwardWheel", 0.8f, phWheel.Forward) })
            {
                var w = Kit.Go(name, bike.transform, typeof(WheelJoint2D), typeof(CircleCollider2D), typeof(phWheelStateTracker));
                w.transform.localPosition = new Vector3(x, -0.5f);
                var joint = w.GetComponent<WheelJoint2D>();
                joint.connectedBody = body;
                joint.connectedAnchor = new Vector2(x, -0.5f);
                var sensor = w.AddComponent<CircleCollider2D>();
                sensor.isTrigger = true;
                sensor.radius = 0.6f;
                Kit.Set(w.GetComponent<phWheelStateTracker>(), "wheelType", wheel);
                Kit.Set(bike.GetComponent<phWheelsController>(), name == "BackWheel" ? "backWheel" : "forwardWheel", joint);
            }
            var controls = bike.GetComponent<phWheelsController>();
            foreach (var (name, x) in new[] { ("BackwardButton", -700f), ("ForwardButton", 700f) })
            {
                var b = Kit.Button(name, play.transform, name == "ForwardButton" ? "前进" : "后退");
                ((RectTransform)b.transform).anchoredPosition = new Vector2(x, -400);
                Kit.Set(controls, name == "ForwardButton" ? "forwardButton" : "backwardButton", b);
            }

            // the ground: a SpriteShape whose spline runs from a bottom corner over a flat start to the end pair
            var terrain = Kit.Go("Terrain", null, typeof(SpriteShapeController), typeof(EdgeCollider2D), typeof(phInfinityLevelGenerator));
            terrain.tag = "Rideable";
            var spline = terrain.GetComponent<SpriteShapeController>().spline;
            var points = new[] { new Vector3(-10f, -10f), new Vector3(-10f, 0f), new Vector3(20f, 0f), new Vector3(20f, -10f) };
            for (int i = 0; i < points.Length; i++) spline.InsertPointAt(i, points[i]);
            var generator = terrain.GetComponent<phInfinityLevelGenerator>();
            ((phTerrainEdgeInfo)Kit.Get(generator, "edgeInfo")).MaxShapeHeight = 6f;
            Kit.Set(generator, "bike", bike.transform);
            Kit.Set(score, "bike", bike.transform);
            Kit.Set(gm, "bikeObject", bike);
        }
    }
}
