// Stand-in for Unity's logging, application, screen, system and value types. The renderer is not rebuilt:
// drawn lines are only recorded, and a screenshot is a blank image of the screen's size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Stand-in for the renderer: every Debug.DrawLine call, in order.</summary>
        public static readonly List<(Vector3 start, Vector3 end, Color color)> drawnLines = new List<(Vector3, Vector3, Color)>();

        /// <summary>
        /// The context argument is ignored. Unity uses it to highlight that object when the message
        /// is selected in the Console.
        /// </summary>
        public static void Log(object message, Object context = null) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) =>
            Raise($"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "", LogType.Exception);
        /// <summary>
        /// duration is ignored here. In Unity the line stays visible in the Scene view for that
        /// many seconds.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) => drawnLines.Add((start, end, color));

        static void Write(object message, LogType type) => Raise(message?.ToString(), Environment.StackTrace, type);

        static void Raise(string message, string stackTrace, LogType type)
        {
            Console.WriteLine($"[{type}] {message}");
            Application.RaiseLog(message, stackTrace, type);
        }
    }

    public static class Gizmos
    {
        /// <summary>Stand-in for the renderer: every Gizmos.DrawLine call, in order.</summary>
        public static readonly List<(Vector3 from, Vector3 to)> drawnLines = new List<(Vector3, Vector3)>();
        public static void DrawLine(Vector3 from, Vector3 to) => drawnLines.Add((from, to));
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate = -1;
        /// <summary>
        /// A fixed value, whereas Unity reports the version set in the project's Player Settings.
        /// </summary>
        public static string version = "1.0";
        /// <summary>Stand-in: settable, so that a host or test can point saves at a folder of its own.</summary>
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galnefen");
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>Stand-in: set by Quit, read by the host's frame loop.</summary>
        public static bool isQuitRequested { get; private set; }

        public static void Quit() => isQuitRequested = true;

        internal static void RaiseLog(string message, string stackTrace, LogType type) => logMessageReceived?.Invoke(message, stackTrace, type);

        internal static void Reset()
        {
            isQuitRequested = false;
            logMessageReceived = null;
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        /// <summary>Stand-in: the display's modes, settable as a host would report them.</summary>
        public static Resolution[] resolutions = { new Resolution { width = 1920, height = 1080, refreshRate = 60 } };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string operatingSystem => RuntimeInformation.OSDescription;
        /// <summary>
        /// These return fixed values, whereas Unity reports the actual graphics device's name, ID
        /// and memory size.
        /// </summary>
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsDeviceID => 0;
        public static int graphicsMemorySize => 0;
        public static string deviceModel => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public int width { get; private set; }
        public int height { get; private set; }

        /// <summary>Takes the size from a PNG's header; the stand-in keeps no pixels.</summary>
        public bool LoadImage(byte[] data)
        {
            // Any array of at least 24 bytes is accepted and read as a PNG header, with no check
            // of the signature. Unity returns false for data it cannot decode, and it also reads
            // JPG.
            if (data.Length < 24) return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }

        /// <summary>A PNG of the texture: 8-bit RGB, every pixel black.</summary>
        public byte[] EncodeToPNG()
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) zlib.Write(row);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            for (int i = 0; i < 4; i++) buffer[offset + i] = (byte)(value >> (24 - 8 * i));
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteInt(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte)type[i];
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(chunk, chunk.Length - 4, (int)~crc);
            stream.Write(chunk);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// rect and pivot are ignored, whereas a Unity sprite keeps them to choose and place its
        /// part of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height);
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public override string ToString() => $"({x}, {y})";
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }

    public struct Rect
    {
        public float xMin, yMin, xMax, yMax;
        public Rect(float x, float y, float width, float height) { xMin = x; yMin = y; xMax = x + width; yMax = y + height; }
        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect { xMin = xmin, yMin = ymin, xMax = xmax, yMax = ymax };
        public float width => xMax - xMin;
        public float height => yMax - yMin;
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : PropertyAttribute
    {
        /// <summary>
        /// The header text is discarded, whereas Unity shows it above the field in the Inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : PropertyAttribute
    {
        /// <summary>
        /// The tooltip text is discarded, whereas Unity shows it when the field is hovered in the
        /// Inspector.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }
}

namespace Unity.Properties
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class GeneratePropertyBagAttribute : Attribute { }
}

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        event Action calls;
        public void AddListener(Action call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.TextCore
{
    public struct GlyphRect
    {
        public int x, y, width, height;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene activeScene;
        public static Scene GetActiveScene() => activeScene;
        /// <summary>Stand-in: records the scene as the active one; there are no scene files to load.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => activeScene = new Scene { name = sceneName };
    }
}
