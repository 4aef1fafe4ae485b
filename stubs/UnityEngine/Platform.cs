// Stand-in for the Unity engine: the platform (from UNITY_PLATFORM), its paths, device input, the log,
// WWW for local files and the attributes the plug-in's fields carry.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    /// <summary>
    /// The player's files lie under the folder "Player" beside the running program, one folder a platform,
    /// laid out as on that platform.
    /// </summary>
    public static class Application
    {
        private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Player");

        /// <summary>
        /// This can be set, and it starts from the UNITY_PLATFORM environment variable, falling
        /// back to LinuxEditor when that is missing or not a member name. In Unity it is read-only
        /// and fixed by the running player.
        /// </summary>
        public static RuntimePlatform platform { get; set; } =
            Enum.TryParse(Environment.GetEnvironmentVariable("UNITY_PLATFORM"), out RuntimePlatform configured) ? configured : RuntimePlatform.LinuxEditor;

        private static string PlatformRoot { get { return Path.Combine(Root, platform.ToString()); } }

        /// <summary>Android: the .apk itself; iOS: the app's Data folder; elsewhere the Assets folder.</summary>
        public static string dataPath
        {
            get
            {
                switch (platform)
                {
                    case RuntimePlatform.Android: return PlatformRoot + "/base.apk";
                    case RuntimePlatform.IPhonePlayer: return PlatformRoot + "/Data";
                    default: return PlatformRoot + "/Assets";
                }
            }
        }

        public static string streamingAssetsPath
        {
            get
            {
                switch (platform)
                {
                    case RuntimePlatform.Android: return "jar:file://" + dataPath + "!/assets";
                    case RuntimePlatform.IPhonePlayer: return dataPath + "/Raw";
                    default: return dataPath + "/StreamingAssets";
                }
            }
        }

        public static string persistentDataPath
        {
            get { return PlatformRoot + "/files"; }
        }
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown,
    }

    /// <summary>
    /// Unity reads deviceOrientation from the device's sensors and gives it no setter. In this stub
    /// it stays Unknown until the program sets it.
    /// </summary>
    public static class Input
    {
        /// <summary>Set by the program that stands for the device.</summary>
        public static DeviceOrientation deviceOrientation { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    /// <summary>Reads file:// and jar:file://archive!/entry URLs, at once.</summary>
    public sealed class WWW : IDisposable
    {
        public WWW(string url)
        {
            try
            {
                if (url.StartsWith("jar:file://"))
                {
                    var parts = url.Substring("jar:file://".Length).Split("!/", 2);
                    using (var archive = ZipFile.OpenRead(parts[0]))
                    using (var entry = archive.GetEntry(parts[1]).Open())
                    using (var content = new MemoryStream())
                    {
                        entry.CopyTo(content);
                        bytes = content.ToArray();
                    }
                }
                else
                {
                    bytes = File.ReadAllBytes(new Uri(url).LocalPath);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public bool isDone { get { return true; } }
        public byte[] bytes { get; } = new byte[0];
        public string error { get; }

        // Nothing is held open: the file is read whole in the constructor.
        public void Dispose()
        {
        }
    }

    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        private UnityAction _calls;
        public void AddListener(UnityAction call) { _calls += call; }
        public void Invoke() { _calls?.Invoke(); }
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls;
        public void AddListener(UnityAction<T0> call) { _calls += call; }
        public void Invoke(T0 arg0) { _calls?.Invoke(arg0); }
    }

    public class UnityEvent<T0, T1>
    {
        private UnityAction<T0, T1> _calls;
        public void AddListener(UnityAction<T0, T1> call) { _calls += call; }
        public void Invoke(T0 arg0, T1 arg1) { _calls?.Invoke(arg0, arg1); }
    }
}
