// Stand-in for the Unity engine (SceneManagement, Networking, Video, Tilemaps, U2D): scenes through the host's list,
// web requests over real HTTP, and players, tilemaps and splines that keep their state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public struct Scene
    {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => handle > 0 && handle <= SceneManager.Names.Count ? SceneManager.Names[handle - 1] : handle == Runtime.DontDestroyScene ? "DontDestroyOnLoad" : "";
        public int buildIndex => Runtime.SceneNames.IndexOf(name);
        /// <summary>
        /// Only the active scene and the DontDestroyOnLoad scene count as loaded here, whereas
        /// Unity also reports additively loaded scenes as loaded.
        /// </summary>
        public bool isLoaded => handle == Runtime.ActiveSceneHandle || handle == Runtime.DontDestroyScene;
        public int handleValue => handle;
        public bool IsValid() => handle != 0;
        public GameObject[] GetRootGameObjects() { int h = handle; return Runtime.AllObjects.Where(g => g.sceneHandle == h && g.transform.parent == null).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }
    public static class SceneManager
    {
        internal static readonly List<string> Names = new List<string>();
        internal static int HandleOf(string name) { int i = Names.IndexOf(name); if (i < 0) { Names.Add(name); i = Names.Count - 1; } return i + 1; }
        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityEngine.Events.UnityAction<Scene> sceneUnloaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        internal static void RaiseUnloaded(Scene s) => sceneUnloaded?.Invoke(s);
        internal static void ResetEvents() { sceneLoaded = null; sceneUnloaded = null; }
        /// <summary>
        /// Fixed at 1 in this stub, whereas Unity returns how many scenes are currently loaded,
        /// which exceeds 1 after additive loads.
        /// </summary>
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => Runtime.SceneNames.Count;
        public static Scene GetActiveScene() => new Scene(Runtime.ActiveSceneHandle);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// The mode is ignored: Additive replaces the scene here just as Single does, whereas Unity
        /// keeps the current scenes loaded beside the new one.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Runtime.RequestScene(sceneName);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(sceneBuildIndex);
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Runtime.SceneNames.Count) { Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings"); return; }
            Runtime.RequestScene(Runtime.SceneNames[sceneBuildIndex]);
        }
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // Progress is 0.9 from the start here, while Unity's climbs from 0 as the load
            // proceeds.
            var op = new AsyncOperation { progress = 0.9f };
            Runtime.RequestScene(sceneName);
            Runtime.Schedule(Time.time, op.Finish);
            return op;
        }
        /// <summary>
        /// An index outside the build list throws from the list lookup here, whereas Unity logs an
        /// error and returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(Runtime.SceneNames[sceneBuildIndex]);
        /// <summary>
        /// Any name ever recorded in Names yields a valid scene here, loaded or not, whereas Unity
        /// searches only the loaded scenes and otherwise returns an invalid scene.
        /// </summary>
        public static Scene GetSceneByName(string name) => Names.Contains(name) ? new Scene(HandleOf(name)) : default;
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] bytes = new byte[0];
        public byte[] data => bytes;
        public string text => Encoding.UTF8.GetString(bytes);
        public bool isDone { get; internal set; }
        internal virtual void Receive(byte[] body) { bytes = body; isDone = true; }
        public void Dispose() { }
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler { }
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        public DownloadHandlerFile(string path) { this.path = path; }
        public bool removeFileOnAbort { get; set; }
        internal override void Receive(byte[] body) { base.Receive(body); System.IO.File.WriteAllBytes(path, body); }
    }
    public class UploadHandler : IDisposable { internal byte[] body; public string contentType { get; set; } public void Dispose() { } }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { body = data; } }
    public class UnityWebRequestAsyncOperation : AsyncOperation { public UnityWebRequest webRequest { get; internal set; } }

    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }

    /// <summary>A real HTTP request; it completes on the stand-in's frame loop once the response is in.</summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";
        static readonly HttpClient client = new HttpClient();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        Dictionary<string, string> responseHeaders;
        Task<HttpResponseMessage> task;
        System.Threading.CancellationTokenSource cancel;

        public UnityWebRequest() { }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes => (ulong)(downloadHandler?.bytes.Length ?? 0);
        /// <summary>
        /// Both progress values are only 0 or 1 here, with nothing in between, whereas Unity
        /// reports partial progress during a transfer.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;
        public float uploadProgress => isDone ? 1f : 0f;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data) { contentType = "application/x-www-form-urlencoded" });
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
            => new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = contentType });
        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetRequestHeader(string name) => headers.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var msg = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null)
            {
                msg.Content = new ByteArrayContent(uploadHandler.body ?? new byte[0]);
                if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
            }
            foreach (var h in headers)
                if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) { msg.Content ??= new ByteArrayContent(new byte[0]); msg.Content.Headers.Remove(h.Key); msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
            cancel = new System.Threading.CancellationTokenSource();
            if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            try { task = client.SendAsync(msg, cancel.Token); }
            catch (Exception ex) { Fail(Result.ConnectionError, ex.Message); op.Finish(); return op; }
            void Poll()
            {
                if (!task.IsCompleted) { Runtime.Schedule(Time.time, Poll); return; }
                Complete();
                op.Finish();
            }
            // the frame loop waits for the answer: a request is done within the frame in which it comes back
            try { task.Wait(TimeSpan.FromSeconds(timeout > 0 ? timeout : 30)); } catch (AggregateException) { }
            Runtime.Schedule(Time.time, Poll);
            return op;
        }
        void Complete()
        {
            if (task.IsFaulted || task.IsCanceled)
            {
                var ex = task.Exception?.GetBaseException();
                Fail(Result.ConnectionError, task.IsCanceled ? "Request timeout" : ex is HttpRequestException ? "Cannot connect to destination host" : ex?.Message);
                return;
            }
            var resp = task.Result;
            responseCode = (long)resp.StatusCode;
            responseHeaders = resp.Headers.Concat(resp.Content.Headers).ToDictionary(h => h.Key, h => string.Join(", ", h.Value));
            var body = resp.Content.ReadAsByteArrayAsync().Result;
            downloadHandler?.Receive(body);
            if (responseCode >= 400) { result = Result.ProtocolError; error = $"HTTP/1.1 {responseCode} {resp.ReasonPhrase}"; }
            else result = Result.Success;
            isDone = true;
        }
        void Fail(Result r, string message) { result = r; error = message; isDone = true; }
        public void Abort() { cancel?.Cancel(); if (!isDone) Fail(Result.ConnectionError, "Request aborted"); }
        public void Dispose() { }
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { CameraFarPlane, CameraNearPlane, RenderTexture, MaterialOverride, APIOnly }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
    public enum VideoTimeUpdateMode { DSPTime, GameTime, UnscaledGameTime }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }
    public class VideoClip : Object { public double length { get; set; } }

    /// <summary>Keeps a player's state: Prepare completes on the next frame for an existing file or an http(s) URL, else raises errorReceived.</summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted, started, loopPointReached;
        public event ErrorEventHandler errorReceived;
        bool prepared, playing;
        float startedAt;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public VideoTimeUpdateMode timeUpdateMode { get; set; }
        public VideoAspectRatio aspectRatio { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool skipOnDrop { get; set; } = true;
        public bool isLooping { get; set; }
        public bool isPrepared => prepared;
        public bool isPlaying => playing;
        /// <summary>
        /// Length, width and height are plain settable values here, defaulting to 60 seconds and
        /// 1280 by 720, whereas Unity reads them from the clip or URL and exposes them read-only.
        /// </summary>
        public double length { get; set; } = 60.0;
        public uint width { get; set; } = 1280;
        public uint height { get; set; } = 720;
        double at; // the position while not playing
        public double time { get => playing ? Time.time - startedAt : at; set { at = value; startedAt = Time.time - (float)value; if (playing) ScheduleEnd(); } }
        public void Prepare()
        {
            Runtime.Schedule(Time.time + 0.1f, () => // opening the file takes a moment: never within the frame that asked
            {
                bool ok = source == VideoSource.VideoClip ? clip != null
                    : !string.IsNullOrEmpty(url) && (url.StartsWith("http://") || url.StartsWith("https://") || System.IO.File.Exists(url.Replace("file://", "")));
                if (!ok) { errorReceived?.Invoke(this, "Can't play movie [" + url + "]"); return; }
                prepared = true;
                prepareCompleted?.Invoke(this);
            });
        }
        public void Play()
        {
            if (!prepared) { Prepare(); prepareCompleted += StartWhenPrepared; return; }
            if (playing) return;
            playing = true; startedAt = Time.time - (float)at;
            started?.Invoke(this);
            ScheduleEnd();
        }
        void ScheduleEnd() => Runtime.Schedule(Time.time + (float)(length - time), () => { if (playing && time >= length - 0.01) { loopPointReached?.Invoke(this); if (isLooping) { startedAt = Time.time; ScheduleEnd(); } else { playing = false; at = 0; } } });
        void StartWhenPrepared(VideoPlayer p) { prepareCompleted -= StartWhenPrepared; Play(); }
        public void Pause() { at = time; playing = false; }
        public void Stop() { playing = false; prepared = false; at = 0; }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }
    public class Tile : TileBase { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }
    public sealed class Tilemap : Behaviour
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public void SetTile(Vector3Int position, TileBase tile) { if (tile == null) tiles.Remove(position); else tiles[position] = tile; }
        public TileBase GetTile(Vector3Int position) => tiles.TryGetValue(position, out var t) ? t : null;
        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;
        public bool HasTile(Vector3Int position) => tiles.ContainsKey(position);
        public void ClearAllTiles() => tiles.Clear();
        /// <summary>
        /// Cells are one unit wide in the tilemap's local space here, whereas Unity's WorldToCell
        /// and GetCellCenterWorld use the parent Grid's cell size, gap and layout.
        /// </summary>
        public Vector3Int WorldToCell(Vector3 p) => Vector3Int.FloorToInt(transform.InverseTransformPoint(p));
        public Vector3 GetCellCenterWorld(Vector3Int cell) => transform.TransformPoint(new Vector3(cell.x + 0.5f, cell.y + 0.5f, cell.z));
    }
}

namespace UnityEngine.U2D
{
    /// <summary>The points of a SpriteShape's spline.</summary>
    public class Spline
    {
        readonly List<Vector3> points = new List<Vector3>();
        public int GetPointCount() => points.Count;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPosition(int index, Vector3 point) => points[index] = point;
        public void InsertPointAt(int index, Vector3 point) => points.Insert(index, point);
        public void RemovePointAt(int index) => points.RemoveAt(index);
    }
    public class SpriteShapeController : MonoBehaviour
    {
        public Spline spline { get; } = new Spline();
        // as Unity's autoUpdateCollider: an EdgeCollider2D beside it follows the spline
        void LateUpdate()
        {
            var edge = GetComponent<EdgeCollider2D>();
            if (edge != null) edge.points = Enumerable.Range(0, spline.GetPointCount()).Select(i => (Vector2)spline.GetPosition(i)).ToArray();
        }
    }
}
