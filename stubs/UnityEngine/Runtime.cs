// Stand-in for the Unity engine: application, player prefs, resources, input, cursor, camera and raycasts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Where the player keeps its files: $XDG_CONFIG_HOME (or ~/.config)/unity3d/HMScanner.</summary>
        internal static string Home
        {
            get
            {
                string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                if (string.IsNullOrEmpty(config)) config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");
                return Path.Combine(config, "unity3d", "HMScanner");
            }
        }
        /// <summary>The player makes it at start (Player.Run); CountManager deletes it at quit.</summary>
        public static string persistentDataPath { get { return Path.Combine(Home, "HMScanner"); } }
        /// <summary>
        /// Only sets a flag where Unity's player would exit. The running command and its frame
        /// finish, and Player.Run's loop stops before reading another line.
        /// </summary>
        public static void Quit() { Engine.quitRequested = true; }
    }

    /// <summary>Kept in a file beside persistentDataPath (not inside it), so it outlives that folder.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string File { get { return Path.Combine(Application.Home, "prefs"); } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (System.IO.File.Exists(File))
                    foreach (var line in System.IO.File.ReadAllLines(File))
                    {
                        int tab = line.IndexOf('\t');
                        if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
                    }
                return values;
            }
        }
        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n"); }
        static string Unescape(string s) { return System.Text.RegularExpressions.Regex.Replace(s, @"\\(.)", m => m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value == "t" ? "\t" : m.Groups[1].Value); }

        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out string v) ? v : defaultValue; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue; }
        /// <summary>
        /// Each set writes the file at once, while Unity keeps changes in memory until Save or a
        /// normal quit. Values are stored untyped, so GetInt parses whatever string is held.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; Save(); }
        public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Application.Home);
            System.IO.File.WriteAllLines(File, values.Select(p => Escape(p.Key) + "\t" + Escape(p.Value)));
        }
        /// <summary>Forgets what is in memory (the host reloads the file at the next read).</summary>
        public static void Reload() { values = null; }
    }

    /// <summary>Missing art is a blank placeholder: every load gives a blank object of the asked type.</summary>
    public static class Resources
    {
        public static Object Load(string path) { return GameObject.CreateAsset(path); }
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return (T)(Object)GameObject.CreateAsset(path);
            if (typeof(T) == typeof(Sprite)) return (T)(Object)Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            if (typeof(T) == typeof(Texture2D)) return (T)(Object)new Texture2D(1, 1);
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.name = path;
            return o;
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public enum KeyCode
    {
        None, Backspace, Delete, Tab, Return, Escape, Space, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftControl, RightControl, LeftShift, RightShift, LeftAlt, RightAlt
    }

    public static class Input
    {
        internal static readonly HashSet<int> buttonsDown = new HashSet<int>();
        internal static readonly HashSet<int> buttonsHeld = new HashSet<int>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown.Contains(button); }
        public static bool GetMouseButton(int button) { return buttonsHeld.Contains(button) || buttonsDown.Contains(button); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        /// <summary>
        /// Same as GetKeyDown: only keys pressed this frame count, whereas Unity's GetKey stays
        /// true while a key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) { return keysDown.Contains(key); }
        internal static void EndFrame() { buttonsDown.Clear(); keysDown.Clear(); }
    }

    public enum CursorMode { Auto, ForceSoftware }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { current = texture; }
    }

    public class Camera : Behaviour
    {
        static Camera mainCamera;
        /// <summary>
        /// Unity gives the camera tagged MainCamera, or null if there is none. Here a camera is
        /// made on first use and kept.
        /// </summary>
        public static Camera main { get { return mainCamera ?? (mainCamera = new GameObject("Main Camera").AddComponent<Camera>()); } }
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, new Vector3(0, 0, 1)); }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider?.transform; } }
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { public Vector3 size = Vector3.one; }

    public static class Physics
    {
        /// <summary>Hits the collider of the object the current click aims at.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            // The ray is ignored. Outside a click, pointerTarget is null, so nothing is hit.
            var target = Player.pointerTarget;
            if (target == null || !target.activeInHierarchy) return false;
            hit.collider = target.components.OfType<Collider>().FirstOrDefault();
            return hit.collider != null;
        }
    }

    /// <summary>Screen points are world points: the player's pointer stands where the aimed object stands.</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, 0);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = screenPoint - (Vector2)rect.position;
            return true;
        }
    }

    public class TextEditor
    {
        public string text = string.Empty;
        public void SelectAll() { }
        public void Copy() { Player.clipboard = text; }
    }
}
