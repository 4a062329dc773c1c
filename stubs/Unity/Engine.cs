// Stand-in for the Unity engine's frame loop, time, application, assets and small value types; the console is the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using UnityEngine;

namespace UnityStandIn
{
    /// <summary>
    /// The player's and the tests' entry point: runs one frame of Start, Update and coroutines.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        private static float lastFrameTime = -1f;

        public static bool IsQuitting { get; internal set; }

        public static void RunFrame()
        {
            frameCount++;
            float now = Time.realtimeSinceStartup;
            Time.deltaTime = lastFrameTime < 0f ? 0f : now - lastFrameTime;
            Time.smoothDeltaTime = Time.smoothDeltaTime == 0f ? Time.deltaTime : Mathf.Lerp(Time.smoothDeltaTime, Time.deltaTime, 0.2f);
            lastFrameTime = now;

            List<MonoBehaviour> behaviours = GameObject.all.Where(gameObject => gameObject.activeInHierarchy)
                .SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour.awoken && !behaviour.started))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => behaviour && behaviour.gameObject.activeInHierarchy))
            {
                behaviour.Call("Update");
            }
            foreach (Coroutine coroutine in coroutines.ToList().Where(coroutine => coroutine.CanResume))
            {
                coroutine.Step();
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
        }

        /// <summary>
        /// Destroys every object and forgets the quit, so that the next scene starts anew.
        /// </summary>
        public static void Clear()
        {
            foreach (GameObject gameObject in GameObject.all.Where(gameObject => gameObject.transform.parent == null).ToList())
            {
                UnityEngine.Object.DestroyImmediate(gameObject);
            }
            coroutines.Clear();
            lastFrameTime = -1f;
            IsQuitting = false;
        }

        internal static void Show(UnityEngine.Object target, string what)
        {
            Console.WriteLine($"[screen] {target.name} {what}");
        }
    }
}

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float deltaTime { get; internal set; }
        public static float smoothDeltaTime { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine($"[log] {message}");
        public static void LogWarning(object message) => Console.WriteLine($"[warning] {message}");
        public static void LogError(object message) => Console.WriteLine($"[error] {message}");
        public static void LogException(Exception exception) => Console.WriteLine($"[exception] {exception}");
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        Chinese, Dutch, English, French, German, Italian, Japanese, Korean, Polish, Portuguese, Russian, Spanish, Unknown
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed
    }

    public static class Application
    {
        /// <summary>
        /// Any available network interface counts as local area network here; the carrier value,
        /// which Unity reports on mobile data, never comes back.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkInterface.GetIsNetworkAvailable()
            ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        /// <summary>
        /// Maps the UI culture's parent name, such as English for en-US, into this short enum;
        /// other languages give Unknown, where Unity has a value for many more.
        /// </summary>
        public static SystemLanguage systemLanguage => Enum.TryParse(CultureInfo.CurrentUICulture.Parent.EnglishName, out SystemLanguage language)
            ? language : SystemLanguage.Unknown;

        /// <summary>
        /// Only prints the address, whereas Unity opens it in the default browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine($"[screen] open URL {url}");

        /// <summary>
        /// Calls OnApplicationQuit on every component, then ends the frame loop.
        /// </summary>
        public static void Quit()
        {
            Console.WriteLine("[screen] application quit");
            foreach (MonoBehaviour behaviour in GameObject.all.SelectMany(gameObject => gameObject.components.OfType<MonoBehaviour>()).ToList())
            {
                behaviour.Call("OnApplicationQuit");
            }
            UnityStandIn.Engine.IsQuitting = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Only prints the requested size and mode; no window changes, unlike in Unity.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Console.WriteLine($"[screen] window size {width}x{height} {fullscreenMode}");
        }
    }

    public static class SystemInfo
    {
        public static string deviceModel => Environment.MachineName;
        /// <summary>
        /// Hashed from the machine and user names, so two users of one machine get different
        /// values, unlike Unity's per-device identifier.
        /// </summary>
        public static string deviceUniqueIdentifier => new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + Environment.UserName))).ToString("N");
        public static string processorType => RuntimeInformation.ProcessArchitecture + " x" + Environment.ProcessorCount;
        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    /// <summary>
    /// Loads assets from the Resources folder beside the build output: a TextAsset or a ScriptableObject
    /// from a .json file, a Sprite from a .png file.
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }

            Object asset;
            if (typeof(T) == typeof(TextAsset))
            {
                asset = new TextAsset { text = File.ReadAllText(file) };
            }
            else if (typeof(T) == typeof(Sprite))
            {
                var texture = new Texture2D(2, 2);
                // A loaded Sprite here is an empty object holding no texture, unlike Unity's,
                // which carries the image.
                asset = texture.LoadImage(File.ReadAllBytes(file)) ? new Sprite() : null;
            }
            else
            {
                // Other types are filled from JSON text, whereas Unity loads its own serialized
                // asset format.
                asset = ScriptableObject.CreateInstance(typeof(T));
                JsonConvert.PopulateObject(File.ReadAllText(file), asset);
            }
            if (asset != null)
            {
                asset.name = Path.GetFileName(path);
            }
            return (T)asset;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes a PNG's size from its header; returns false for data that is not a PNG.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature))
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Animator : MonoBehaviour
    {
        /// <summary>
        /// Only prints the value; unlike Unity's Animator, there is no state machine for it to
        /// drive.
        /// </summary>
        public void SetInteger(string name, int value)
        {
            UnityStandIn.Engine.Show(this, $"{name} = {value}");
        }
    }

    public class AnimationCurve
    {
        private float timeStart, valueStart, timeEnd, valueEnd;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };
        }

        public float Evaluate(float time)
        {
            float t = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
            return Mathf.Lerp(valueStart, valueEnd, t * t * (3f - 2f * t));
        }
    }

    public class CanvasGroup : MonoBehaviour
    {
        private float _alpha = 1f;

        public bool blocksRaycasts { get; set; } = true;

        /// <summary>
        /// Prints when the group becomes fully visible or fully hidden.
        /// </summary>
        public float alpha
        {
            get => _alpha;
            set
            {
                if (value != _alpha && (value == 0f || value == 1f))
                {
                    UnityStandIn.Engine.Show(this, value == 0f ? "faded out" : "faded in");
                }
                _alpha = value;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Counts only the managed heap, whereas Unity's figure is the memory the engine itself
        /// allocated.
        /// </summary>
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
    }
}
