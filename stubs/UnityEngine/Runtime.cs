// A plain stand-in for Unity's engine, written for this project: project settings (tags, layers,
// sorting layers, the layer collision pairs, read from ProjectSettings/*.json beside the binary),
// Time, Input as the host sets it, Debug, Application and SceneManager. It leaves out the input
// manager's own axis smoothing and dead zones, the console window and everything editor-only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ProjectSettings
    {
        internal static readonly List<string> tags;
        internal static readonly string[] layers;
        internal static readonly string[] sortingLayers;
        internal static readonly bool[,] layerCollisions = new bool[32, 32];

        static ProjectSettings()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "ProjectSettings");
            using (JsonDocument tagManager = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "TagManager.json"))))
            {
                tags = ReadNames(tagManager.RootElement.GetProperty("tags"));
                layers = ReadNames(tagManager.RootElement.GetProperty("layers")).ToArray();
                sortingLayers = ReadNames(tagManager.RootElement.GetProperty("sortingLayers")).ToArray();
            }
            using (JsonDocument physics = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "Physics2DSettings.json"))))
            {
                foreach (JsonElement pair in physics.RootElement.GetProperty("layerCollisions").EnumerateArray())
                {
                    int a = LayerMask.NameToLayer(pair[0].GetString());
                    int b = LayerMask.NameToLayer(pair[1].GetString());
                    layerCollisions[a, b] = true;
                    layerCollisions[b, a] = true;
                }
            }
        }

        static List<string> ReadNames(JsonElement array)
        {
            List<string> names = new List<string>();
            foreach (JsonElement name in array.EnumerateArray()) names.Add(name.GetString());
            return names;
        }
    }

    public struct SortingLayer
    {
        /// <summary>
        /// A sorting layer's id here is its index in ProjectSettings.sortingLayers, so the first
        /// layer is 0, while Unity gives each sorting layer a unique id that is not an ordered
        /// value.
        /// </summary>
        public int id { get; private set; }

        public static SortingLayer[] layers
        {
            get
            {
                SortingLayer[] result = new SortingLayer[ProjectSettings.sortingLayers.Length];
                for (int i = 0; i < result.Length; i++) result[i] = new SortingLayer { id = i };
                return result;
            }
        }

        internal static string IDToName(int id)
        {
            return id >= 0 && id < ProjectSettings.sortingLayers.Length ? ProjectSettings.sortingLayers[id] : "<unknown layer>";
        }

        internal static int NameToID(string name) { return Array.IndexOf(ProjectSettings.sortingLayers, name); }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < 32 ? ProjectSettings.layers[layer] : "";
        }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(ProjectSettings.layers, layerName);
        }
    }

    public static class Time
    {
        public static float time { get { return (float)EngineLoop.time; } }
        public static float deltaTime { get { return EngineLoop.frameTime; } }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        H = 104,
        T = 116
    }

    public static class Input
    {
        internal static readonly Dictionary<string, float> values = new Dictionary<string, float>();
        static readonly HashSet<string> heldLastFrame = new HashSet<string>();
        internal static Vector3 mousePositionValue;
        internal static string[] joystickNames = new string[0];

        public static Vector3 mousePosition { get { return mousePositionValue; } }

        public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

        public static float GetAxis(string axisName) { return Value(axisName); }

        public static bool GetButton(string buttonName) { return Value(buttonName) != 0f; }

        public static bool GetButtonDown(string buttonName) { return GetButton(buttonName) && !heldLastFrame.Contains(buttonName); }

        /// <summary>
        /// The key reads the value the host stored under the enum member's name, such as "Escape"
        /// or "H", rather than the keyboard state Unity reads.
        /// </summary>
        public static bool GetKey(KeyCode key) { return GetButton(key.ToString()); }

        /// <summary>
        /// A name with no value set gives 0, so an unknown axis or button reads as released,
        /// whereas Unity throws an ArgumentException for an axis or button that is not set up in
        /// its input manager.
        /// </summary>
        static float Value(string inputName)
        {
            return inputName != null && values.TryGetValue(inputName, out float value) ? value : 0f;
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            foreach (KeyValuePair<string, float> entry in values)
            {
                if (entry.Value != 0f) heldLastFrame.Add(entry.Key);
            }
        }

        internal static void Clear()
        {
            values.Clear();
            heldLastFrame.Clear();
            mousePositionValue = Vector3.zero;
            joystickNames = new string[0];
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message == null ? "Null" : message.ToString()); }

        /// Draws in Unity's editor view, a renderer: the stand-in takes the call and draws nothing.
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }

        /// Draws in Unity's editor view, a renderer: the stand-in takes the call and draws nothing.
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public static class Application
    {
        /// <summary>
        /// Only sets EngineLoop.quitRequested and returns, while Unity's Quit shuts the running
        /// player down.
        /// </summary>
        public static void Quit() { EngineLoop.quitRequested = true; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// Loads the scene at the start of the next frame, with the builder the host registered.
        public static void LoadScene(string sceneName) { EngineLoop.LoadScene(sceneName); }
    }
}
