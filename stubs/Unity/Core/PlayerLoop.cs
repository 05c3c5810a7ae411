// Stand-in for Unity's player loop surface (engine not rebuilt): EngineHost (not a Unity API: the
// entry point a host uses to step frames), Time on a virtual clock, Application, and the coroutine
// yield instructions (YieldInstruction, WaitForSeconds(Realtime), WaitForEndOfFrame,
// CustomYieldInstruction, Coroutine, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float frameStep = 1f / 30f;
        public static event Action onUpdate;
        public static event Action onReset;
        static string s_persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) EngineCore.Frame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames && !Application.s_quit; i++)
            {
                if (condition()) return true;
                EngineCore.Frame();
            }
            return condition();
        }

        public static void Reset()
        {
            EngineCore.Reset();
            SceneManager.ResetState();
            Time.ResetClock();
            Application.isPlaying = false;
            Application.ResetState();
            Screen.SetResolution(1920, 1080, true); // a new start: the window is the engine's own again
            onReset?.Invoke();
        }

        public static void RegisterScene(string sceneName, Action build) => SceneManager.Register(sceneName, build);

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(s_persistentDataPath); return s_persistentDataPath; }
            set => s_persistentDataPath = value;
        }

        internal static void RaiseUpdate()
        {
            if (onUpdate == null) return;
            foreach (Action a in onUpdate.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        static double s_time, s_unscaled;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)s_time;
        /// <summary>
        /// Both clocks move only by the step passed to Advance, so realtimeSinceStartup here is
        /// virtual time, unlike Unity, where it follows the wall clock.
        /// </summary>
        public static float realtimeSinceStartup => (float)s_unscaled;
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            s_unscaled += step;
            s_time += deltaTime;
        }

        internal static void ResetClock()
        {
            s_time = s_unscaled = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, PS4 = 25, XboxOne = 27, Switch = 32, GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37, PS5 = 38,
    }

    public static class Application
    {
        internal static bool s_quit;
        /// <summary>
        /// False until a scene load sets it and false again after EngineHost.Reset, whereas a Unity
        /// player reports true throughout.
        /// </summary>
        public static bool isPlaying { get; internal set; }
        /// <summary>
        /// Always true in this stub; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static string persistentDataPath => EngineHost.persistentDataPath;
        public static string productName { get; set; } = "Game";
        public static string version { get; set; } = "1.0";
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Chooses only among three player values by host operating system, never an editor, mobile
        /// or console value that Unity can report.
        /// </summary>
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// Only logs the URL here; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);
        public static event Action quitting;
        /// <summary>
        /// Sets the flag that stops RunUntil and raises quitting, but the process keeps running; a
        /// Unity player exits.
        /// </summary>
        public static void Quit()
        {
            s_quit = true;
            quitting?.Invoke();
        }

        internal static void ResetState()
        {
            s_quit = false;
            quitting = null;
            targetFrameRate = -1;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal float m_until;
        internal int m_frame;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
            m_stack.Push(routine);
        }

        internal void Stop()
        {
            m_done = true;
            m_stack.Clear();
            m_owner.m_coroutines.Remove(this);
        }
    }

    // Finish() is the engine hook (same assembly) that other stand-ins call to complete an operation.
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_completed;
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal void Finish()
        {
            isDone = true;
            progress = 1f;
            var c = m_completed;
            m_completed = null;
            try { c?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
