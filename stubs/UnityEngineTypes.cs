// Stand-in for the game engine's value types and services (UnityEngine): vectors, colours, the
// collider, logging, prefab loading, levels, the screen, input and time. Only what the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y) : this(x, y, 0) { }
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

        /// <summary>Equal within 1e-5, as in the engine.</summary>
        public static bool operator ==(Vector3 a, Vector3 b) { Vector3 d = a - b; return d.x * d.x + d.y * d.y + d.z * d.z < 1e-10f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object other) { return other is Vector3 v && this == v; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode(); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = (float)Math.Sqrt(toTarget.x * toTarget.x + toTarget.y * toTarget.y + toTarget.z * toTarget.z);
            if (distance <= maxDistanceDelta || distance == 0) return target;
            return current + toTarget * (maxDistanceDelta / distance);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public class BoxCollider : Behaviour
    {
        public Vector3 size = new Vector3(1, 1, 1);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine("[log] " + message); }
    }

    public class HideInInspector : Attribute { }

    public static class Time
    {
        /// <summary>
        /// Time.deltaTime is a fixed 0.02 seconds in this stub, unlike Unity, where it is the
        /// measured length of the last frame, so frame counts map exactly to seconds (one second is
        /// 50 frames).
        /// </summary>
        public static float deltaTime { get { return 0.02f; } }
    }

    public static class Input
    {
        public static bool anyKeyDown { get { return Engine.anyKeyDown; } }
    }

    /// <summary>
    /// Reads Resources/&lt;path&gt;.json beside the program: a placeholder prefab with a name, its children and the
    /// component type names on each (no art). Returns a template kept out of the scene.
    /// </summary>
    public static class Resources
    {
        public static Object Load(string path)
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            return buildTemplate(JsonDocument.Parse(File.ReadAllText(file)).RootElement, null);
        }

        private static GameObject buildTemplate(JsonElement spec, Transform parent)
        {
            GameObject template = new GameObject(spec.GetProperty("name").GetString(), false);
            template.transform.parent = parent;
            if (spec.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray()) buildTemplate(child, template.transform);
            if (spec.TryGetProperty("components", out JsonElement components))
                foreach (JsonElement typeName in components.EnumerateArray()) template.AddComponent(findType(typeName.GetString()));
            return template;
        }

        private static Type findType(string typeName)
        {
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(typeName);
                if (type != null) return type;
            }
            throw new TypeLoadException(typeName);
        }
    }

    public class AsyncOperation
    {
        internal string levelName;
        public int priority;
        public bool isDone;
    }

    /// <summary>Level loads take effect at the end of the frame: every scene object is destroyed and the
    /// level's name recorded. The levels themselves are not written.</summary>
    public static class Application
    {
        public static string loadedLevelName { get; internal set; }

        /// <summary>
        /// persistentDataPath here is a "persistent" folder beside the program, unlike Unity, which
        /// gives a per-user data folder that depends on the platform.
        /// </summary>
        public static string persistentDataPath { get { return Path.Combine(AppContext.BaseDirectory, "persistent"); } }

        public static void LoadLevel(string name) { LoadLevelAsync(name); }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation operation = new AsyncOperation { levelName = name };
            Engine.levelLoads.Add(operation);
            return operation;
        }

        public static void Quit() { Engine.QuitRequested = true; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    /// <summary>The display lists a fixed set of sizes; SetResolution records the size and mode.</summary>
    public static class Screen
    {
        public static int width = 1280, height = 720;
        public static bool fullScreen;

        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[] { new Resolution { width = 800, height = 600 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } };
            }
        }

        public static void SetResolution(int width_in, int height_in, bool fullscreen_in)
        {
            width = width_in;
            height = height_in;
            fullScreen = fullscreen_in;
        }
    }
}
