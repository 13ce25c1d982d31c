// Scene "shxq": pick an eye, then tap the numbers 1..N in order while the current one blinks; each level has five more.
using UnityEngine;
using UnityEngine.UI;

namespace Host.Scenes
{
    public static class Shxq
    {
        public const string Name = "shxq";

        public static void Build()
        {
            Kit.MainCamera();
            var canvas = Kit.Canvas().transform;
            var ui = Kit.Add<shxqUIManager>("UIManager", canvas);
            var selection = Kit.Panel("selectionPanel", canvas).transform;
            var start = Kit.Panel("startGamePanel", canvas).transform;
            var gameplay = Kit.Panel("gameplayPanel", canvas).transform;
            // The three panels are stored on the UI manager as GameObjects, not as transforms.
            Kit.Set(ui, "selectionPanel", selection.gameObject);
            Kit.Set(ui, "startGamePanel", start.gameObject);
            Kit.Set(ui, "gameplayPanel", gameplay.gameObject);
            Kit.Set(ui, "leftEyeButton", Kit.Button("leftEyeButton", selection, "左眼"));
            Kit.Set(ui, "rightEyeButton", Kit.Button("rightEyeButton", selection, "右眼"));
            Kit.Set(ui, "startButton", Kit.Button("startButton", start, "开始游戏"));
            // This level text goes both to the UI manager and, further down, to the level manager.
            var levelText = Kit.Add<Text>("levelText", gameplay);
            ((RectTransform)levelText.transform).anchoredPosition = new Vector2(0, 480);
            Kit.Set(ui, "levelText", levelText);
            var back = Kit.Button("backButton", gameplay, "返回");
            ((RectTransform)back.transform).anchoredPosition = new Vector2(-860, 480);
            Kit.Set(ui, "backButton", back);

            var level = Kit.Add<shxqLevelManager>("LevelManager");
            var area = (RectTransform)Kit.Go("gameArea", gameplay).transform;
            // The game area is a 1600 by 800 rect under the gameplay panel and is handed to the
            // level manager.
            area.sizeDelta = new Vector2(1600, 800);
            Kit.Set(level, "gameArea", area);
            Kit.Set(level, "levelText", levelText);
            // The level-complete panel is made inside the gameplay panel, with its own "过关!" text.
            var complete = Kit.Panel("levelCompleteUI", gameplay);
            Kit.Add<Text>("Text", complete.transform).text = "过关!";
            Kit.Set(level, "levelCompleteUI", complete);
            // The blue and red templates come from the same Number method, differing only in their
            // names.
            Kit.Set(level, "blueNumberPrefab", Number("BlueNumber"));
            Kit.Set(level, "redNumberPrefab", Number("RedNumber"));
        }

        static GameObject Number(string name)
        {
            var go = Kit.Prefab(name, typeof(RectTransform), typeof(Image), typeof(shxqNumberPrefab));
            // set here: Kit.FillAll would look for a template's parts among all templates
            Kit.Set(go.GetComponent<shxqNumberPrefab>(), "numberText", Kit.Go("NumberText", go.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            return go;
        }
    }
}
