// Runs the frame loop of the stand-in: scene, input actions at their times, frames of 1/60 s, and the screen at the end.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    public class Player
    {
        public const float FrameTime = 1f / 60f;
        readonly TextWriter output;
        /// <summary>Frames keep pace with the wall clock, for scripts that time themselves by DateTime (training sessions).</summary>
        public bool RealTime;
        public Player(TextWriter output) { this.output = output; }

        /// <summary>
        /// Returns false only for an unknown scene. Any completed run returns true, even one cut
        /// short by a quit request.
        /// </summary>
        public bool Run(string scene, float seconds, List<Actions.Action> actions, string dataDir, Action setup = null)
        {
            // The assembly is added only once, so repeated runs in one process don't list it
            // twice.
            if (!Runtime.AppAssemblies.Contains(typeof(TrGameManager).Assembly)) Runtime.AppAssemblies.Add(typeof(TrGameManager).Assembly);
            // The predicate matches only fields declared on TrAPIConfig.
            Runtime.KeepStatic = f => f.DeclaringType == typeof(TrProject.Config.TrAPIConfig);
            // With no data directory given, data goes to a "games-data" folder under the temp
            // path.
            Runtime.Reset(dataDir ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "games-data"));
            Runtime.Output = output.WriteLine;
            Runtime.SceneNames = SceneList.Names.ToList();
            Runtime.SceneBuilder = SceneList.Build;
            Runtime.SceneLoading += Loading;
            try
            {
                // This check sits inside the try so the finally still detaches the handler and
                // restores the output on this early return.
                if (!SceneList.Names.Contains(scene)) { output.WriteLine($"unknown scene '{scene}'; --list prints the scenes"); return false; }
                setup?.Invoke();
                Runtime.BuildScene(scene);
                // OrderBy is stable, so actions with equal times keep their script order.
                var pending = actions.OrderBy(a => a.At).ToList();
                // For example, 2.5 seconds at 1/60 s per frame gives 150 frames.
                int frames = (int)Math.Round(seconds / FrameTime);
                var wall = System.Diagnostics.Stopwatch.StartNew();
                for (int f = 0; f < frames && !Runtime.QuitRequested; f++)
                {
                    // The list is copied first because Do adds follow-up actions to pending while
                    // this loop runs. The 1e-4 tolerance keeps float drift in the clock from
                    // pushing an action one frame late.
                    foreach (var a in pending.Where(a => a.At <= Time.unscaledTime + 1e-4f).ToList())
                    {
                        pending.Remove(a);
                        Do(a, pending);
                    }
                    Runtime.Frame(FrameTime);
                    // This only sleeps when the run is ahead of the wall clock. A slow frame is
                    // never caught up.
                    if (RealTime && wall.Elapsed.TotalSeconds < Time.unscaledTime) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Time.unscaledTime - wall.Elapsed.TotalSeconds));
                }
                Runtime.ApplicationQuit();
                Screen(output);
                return true;
            }
            finally { Runtime.SceneLoading -= Loading; Runtime.Output = Console.WriteLine; }
        }

        void Loading(string name) => output.WriteLine($"[{Time.time,8:F2}] == scene {name}");

        void Do(Actions.Action a, List<Actions.Action> pending)
        {
            float now = Time.unscaledTime;
            // A follow-up runs at least one frame later, even for a delay of zero. It has no verb,
            // so it reaches the default branch and runs its Run.
            void Later(float after, Action<Actions.Action> run) => pending.Add(new Actions.Action { At = now + Math.Max(after, FrameTime), Run = run });
            switch (a.Verb)
            {
                case "click":
                    {
                        // An unknown object is reported by Find, and the action is dropped.
                        var go = Find(a.Args[0]); if (go == null) return;
                        var pos = Pointer.ScreenPointOf(go);
                        Input.PressMouse(0, pos);
                        Pointer.Down(go, pos);
                        // The press lands in this frame; the release and the click come at least
                        // one frame later.
                        Later(0f, _ => { Input.ReleaseMouse(0, pos); Pointer.Up(go, pos, true); });
                        break;
                    }
                case "down": { var go = Find(a.Args[0]); if (go == null) return; var pos = Pointer.ScreenPointOf(go); Input.PressMouse(0, pos); Pointer.Down(go, pos); break; }
                // Passing false sends pointer-up without a click, so a down/up pair never counts
                // as a click.
                case "up": { var go = Find(a.Args[0]); if (go == null) return; var pos = Pointer.ScreenPointOf(go); Input.ReleaseMouse(0, pos); Pointer.Up(go, pos, false); break; }
                case "drag":
                    {
                        var go = Find(a.Args[0]); if (go == null) return;
                        var to = new Vector2(a.Float(1), a.Float(2));
                        Pointer.Drag(go, Pointer.ScreenPointOf(go), to);
                        break;
                    }
                case "key":
                    {
                        // Key names match case-insensitively. An unknown name throws.
                        var key = (KeyCode)Enum.Parse(typeof(KeyCode), a.Args[0], true);
                        Input.PressKey(key);
                        // An optional second argument is the hold time in seconds; without it the
                        // key is held for one frame.
                        Later(a.Args.Length > 1 ? a.Float(1) : 0f, _ => Input.ReleaseKey(key));
                        break;
                    }
                case "mouse":
                    {
                        // These are raw screen coordinates. An optional third argument is the hold
                        // time.
                        var pos = new Vector2(a.Float(0), a.Float(1));
                        var target = Pointer.Press(pos);
                        Later(a.Args.Length > 2 ? a.Float(2) : 0f, _ => Pointer.Release(pos, target));
                        break;
                    }
                case "type":
                    {
                        var go = Find(a.Args[0]); if (go == null) return;
                        var field = go.GetComponent<UnityEngine.UI.InputField>();
                        // The text is set directly, with the remaining arguments joined by single
                        // spaces, so the script's original spacing is lost.
                        if (field != null) field.text = string.Join(" ", a.Args.Skip(1));
                        else output.WriteLine($"[{Time.time,8:F2}] input: {a.Args[0]} is no input field");
                        break;
                    }
                case "pick":
                    {
                        var go = Find(a.Args[0]); if (go == null) return;
                        var dropdown = go.GetComponent<TMPro.TMP_Dropdown>();
                        if (dropdown != null) dropdown.value = int.Parse(a.Args[1]);
                        else output.WriteLine($"[{Time.time,8:F2}] input: {a.Args[0]} is no dropdown");
                        break;
                    }
                case "screen": Screen(output); break;
                // An unknown verb with no Run does nothing and prints nothing.
                default: a.Run?.Invoke(a); break;
            }
        }

        GameObject Find(string name)
        {
            // Inactive objects and prefab templates are excluded. Among same-named objects, one
            // with an event handler wins.
            var all = Runtime.AllObjects.Where(g => g.name == name && g.activeInHierarchy && g.scene.handleValue != Runtime.PrefabScene).ToList();
            var go = all.FirstOrDefault(g => g.GetComponent<IEventSystemHandler>() != null) ?? all.FirstOrDefault();
            if (go == null) output.WriteLine($"[{Time.time,8:F2}] input: no active object named '{name}'");
            return go;
        }

        /// <summary>Every active text with its object path, then the active panels.</summary>
        public static void Screen(TextWriter output)
        {
            output.WriteLine("== screen");
            var roots = Runtime.AllObjects.Where(g => g.transform.parent == null && g.activeInHierarchy && g.scene.handleValue != Runtime.PrefabScene).ToList();
            var shown = roots.SelectMany(r => Walk(r.transform)).ToList();
            foreach (var t in shown)
            {
                // Precedence is UI Text, then TMP_Text, then TextMesh. Disabled Text and TMP
                // components are skipped.
                string text = t.GetComponent<UnityEngine.UI.Text>() is var ut && ut != null && ut.enabled ? ut.text
                    : t.GetComponent<TMPro.TMP_Text>() is var tt && tt != null && tt.enabled ? tt.text
                    : t.GetComponent<TextMesh>()?.text;
                // Newlines are escaped so each text stays on one output line.
                if (!string.IsNullOrEmpty(text)) output.WriteLine($"{Path(t)}: {text.Replace("\n", "\\n")}");
            }
            output.WriteLine("== panels");
            // A panel is an Image or CanvasGroup under a Canvas that is not a Selectable, so
            // buttons, sliders and the like are not listed.
            foreach (var t in shown)
                if ((t.GetComponent<UnityEngine.UI.Image>() != null || t.GetComponent<CanvasGroup>() != null) && t.GetComponentInParent<Canvas>() != null
                    && t.GetComponent<UnityEngine.UI.Selectable>() == null)
                    output.WriteLine(Path(t));
        }
        static IEnumerable<Transform> Walk(Transform t)
        {
            // An inactive object cuts off its whole subtree, matching activeInHierarchy.
            if (!t.gameObject.activeSelf) yield break;
            yield return t;
            foreach (Transform c in t) foreach (var d in Walk(c)) yield return d;
        }
        /// <summary>
        /// For example, "Canvas/MenuPanel/StartButton".
        /// </summary>
        public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
