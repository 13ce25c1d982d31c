// The host's scene list: every class in Host.Scenes with a Name and a static Build() is a scene of the build,
// MainScene first, then by name. Each builds its scene in code; empty serialized fields are filled after it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Host
{
    public static class SceneList
    {
        static readonly Dictionary<string, MethodInfo> scenes = typeof(SceneList).Assembly.GetTypes()
            .Where(t => t.Namespace == "Host.Scenes" && t.GetField("Name") != null && t.GetMethod("Build") != null)
            .ToDictionary(t => (string)t.GetField("Name").GetValue(null), t => t.GetMethod("Build"));
        public static IEnumerable<string> Names => scenes.Keys.OrderBy(n => n == "MainScene" ? "" : n, StringComparer.Ordinal);
        public static bool Build(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) return false;
            build.Invoke(null, null);
            // every game scene has its way back to MainScene, as the app's scenes do
            if (name != "MainScene")
            {
                var back = Kit.Button("TrReturnButton", Kit.UiRoot(), "返回");
                var tr = back.gameObject.AddComponent<TrReturnButton>();
                ((UnityEngine.RectTransform)back.transform).anchoredPosition = new UnityEngine.Vector2(-860, 490);
                Kit.Set(tr, "countdownText", Kit.Add<UnityEngine.UI.Text>("countdownText", back.transform));
                // the exit confirm as one dialog: its message and buttons hide with it
                var dialog = Kit.Panel("exitConfirmPanel", Kit.UiRoot()).transform;
                Kit.Set(tr, "exitConfirmPanel", dialog.gameObject);
                Kit.Set(tr, "confirmMessageText", Kit.Add<UnityEngine.UI.Text>("confirmMessageText", dialog));
                Kit.Set(tr, "confirmButton", Kit.Button("confirmButton", dialog, "确定"));
                Kit.Set(tr, "cancelButton", Kit.Button("cancelButton", dialog, "取消"));
            }
            Kit.FillAll();
            return true;
        }
    }
}
