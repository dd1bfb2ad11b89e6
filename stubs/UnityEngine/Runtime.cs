// Stand-in for UnityEngine's Time, Application, Screen, SystemInfo, Debug, SceneManager, WWW and the yield
// instructions. Application's data folder comes from the SOLITAIRE_DATA_DIR environment variable; WWW makes a
// real HTTP GET, and SOLITAIRE_URL_BASE (e.g. http://127.0.0.1:8000) replaces the scheme and host of its URLs.
// Frames here take no real time, so a request blocks until it is done (within its 10 s timeout) and the game reads
// the answer on the frame after it asked, as a fast network would give it, whatever the machine's load.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        public static float timeScale { get; set; } = 1;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }

        internal static void Advance(float step)
        {
            deltaTime = step * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1;
            deltaTime = 0;
            time = 0;
        }
    }

    public enum RuntimePlatform { OSXPlayer, IPhonePlayer, Android }

    public enum SystemLanguage { English, Russian, German, French, Japanese }

    public static class Application
    {
        public static string identifier { get { return "com.ixlera.solitaire2018"; } }
        public static string version { get { return "5.01"; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; }

        /// <summary>The SOLITAIRE_DATA_DIR folder, or "solitaire_data" in the working folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SOLITAIRE_DATA_DIR");
                if (string.IsNullOrEmpty(dir)) dir = Path.GetFullPath("solitaire_data");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>Opening a page is the device's part: the URL is printed.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.QuitRequested = true;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "stand-in device"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class Debug
    {
        public static void Log(object message) { Engine.LogHandler?.Invoke("log: " + message); }
        public static void LogError(object message) { Engine.LogHandler?.Invoke("error: " + message); }
    }

    public class YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class AsyncOperation : YieldInstruction { }

    /// <summary>A web request: a real HTTP GET; the coroutine that yields it goes on the next frame, once it is done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<string> m_task;

        public WWW(string url)
        {
            this.url = RewriteUrl(url);
            m_task = s_client.GetStringAsync(this.url);
        }

        public string url { get; private set; }
        public bool isDone { get { return m_task.IsCompleted; } }
        public override bool keepWaiting
        {
            get
            {
                ((IAsyncResult)m_task).AsyncWaitHandle.WaitOne();
                return false;
            }
        }
        public string text { get { return m_task.IsCompletedSuccessfully ? m_task.Result : ""; } }

        public string error
        {
            get
            {
                if (!m_task.IsCompleted || m_task.IsCompletedSuccessfully) return null;
                Exception e = m_task.Exception?.GetBaseException();
                return e != null ? e.Message : "request cancelled";
            }
        }

        public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }

        static string RewriteUrl(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("SOLITAIRE_URL_BASE");
            if (string.IsNullOrEmpty(baseUrl) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return url;
            return baseUrl.TrimEnd('/') + uri.PathAndQuery;
        }

        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect on the next frame, as in Unity.</summary>
        public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
    }
}
