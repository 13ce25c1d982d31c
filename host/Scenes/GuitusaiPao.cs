// Scene "GuitusaiPao" (GuitusaiPao.TrGameManager): tortoise and hare; the turtle changes lanes past obstacles while the rabbit chases.
using GuitusaiPao;
using TMPro;
using UnityEngine;

namespace Host.Scenes
{
    public static class GuitusaiPao
    {
        public const string Name = "GuitusaiPao";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            // The `global::` prefix is needed because the static class `GuitusaiPao` in
            // `Host.Scenes` shadows the namespace of the same name. Without it,
            // `GuitusaiPao.TrGameManager` would be looked up as a member of this class.
            var gm = Kit.Add<global::GuitusaiPao.TrGameManager>("GameManager");
            var menu = Kit.Panel("menuPanel", canvas);
            var start = Kit.Panel("startPanel", canvas);
            var over = Kit.Panel("gameOverPanel", canvas);
            // The three panels are made first so that the buttons below can be parented to their
            // transforms. The field names passed as strings here are not checked by the compiler,
            // so they must match the manager's members exactly.
            Kit.Set(gm, "menuPanel", menu);
            Kit.Set(gm, "startPanel", start);
            Kit.Set(gm, "gameOverPanel", over);
            Kit.Set(gm, "leftEyeButton", Kit.Button("leftEyeButton", menu.transform, "左眼"));
            Kit.Set(gm, "rightEyeButton", Kit.Button("rightEyeButton", menu.transform, "右眼"));
            Kit.Set(gm, "startGameButton", Kit.Button("startGameButton", start.transform, "开始"));
            Kit.Set(gm, "restartButton", Kit.Button("restartButton", over.transform, "重新开始"));
            Kit.Set(gm, "scoreText", Kit.Add<TextMeshProUGUI>("scoreText", canvas));
            Kit.Set(gm, "moveUpButton", Kit.Button("moveUpButton", canvas, "上"));
            Kit.Set(gm, "moveDownButton", Kit.Button("moveDownButton", canvas, "下"));
            Kit.Set(gm, "obstacleSpawner", Kit.Add<TrObstacleSpawner>("ObstacleSpawner"));

            var turtle = Kit.Prefab("Turtle", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(Rigidbody2D), typeof(TrTurtle));
            // A kinematic body is not pulled by gravity or pushed by contacts, so the turtle moves
            // only where code puts it.
            turtle.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Kit.Set(gm, "turtlePrefab", turtle);
            var rabbit = Kit.Prefab("Rabbit", typeof(SpriteRenderer), typeof(TrRabbit));
            Kit.Set(rabbit.GetComponent<TrRabbit>(), "warningTextPrefab", Kit.Prefab("WarningText", typeof(RectTransform), typeof(Canvas), typeof(TextMeshProUGUI)));
            Kit.Set(gm, "rabbitPrefab", rabbit);
            var obstacle = Kit.Prefab("Obstacle", typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(TrObstacle));
            // As a trigger, the obstacle reports an overlap with the turtle as a trigger event
            // instead of blocking it physically.
            obstacle.GetComponent<BoxCollider2D>().isTrigger = true;
            Kit.Set(gm, "obstaclePrefab", obstacle);
            var popup = Kit.Prefab("ScorePopup", typeof(RectTransform), typeof(Canvas), typeof(TextMeshProUGUI), typeof(TrScorePopup));
            popup.GetComponent<TextMeshProUGUI>().text = "+1";
            // The member name keeps its leading underscore as written. The popup's text is preset
            // to "+1" on the prefab, so every instance starts with that label.
            Kit.Set(gm, "_scorePopupPrefab", popup);

            // two track pieces that leapfrog as they scroll; the first moves both
            var track = Kit.Add<TrBackgroundScroller>("Track");
            var other = Kit.Add<TrBackgroundScroller>("Track2");
            // Only `Track` keeps `isMasterBackground` at its default. `Track2` is switched off
            // here and is reached only through `Track`'s `otherBackground` reference.
            other.isMasterBackground = false;
            track.otherBackground = other.gameObject;
            // Both pieces get their own `SpriteRenderer`. They are given the same blank sprite so
            // they tile as a matching pair.
            foreach (var t in new[] { track, other }) t.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Blank("track");
            // The manager is handed only the master piece's renderer, not the second one's.
            Kit.Set(gm, "trackBackground", track.GetComponent<SpriteRenderer>());
        }
    }
}
