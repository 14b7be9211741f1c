// Part of the plain stand-in for the Unity engine (see Object.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool awoken, started, enabledCalled;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal class Coroutine
        {
            public string name;
            public IEnumerator routine;
        }

        /// <summary>
        /// Returns nothing in this stub, unlike Unity, whose StartCoroutine returns a Coroutine
        /// handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) { Run(new Coroutine { routine = routine }); }

        public void StartCoroutine(string methodName)
        {
            Run(new Coroutine { name = methodName, routine = (IEnumerator)FindMethod(GetType(), methodName).Invoke(this, null) });
        }

        public void StopCoroutine(string methodName) { coroutines.RemoveAll(c => c.name == methodName); }

        void Run(Coroutine c)
        {
            coroutines.Add(c);
            Step(c);
        }

        /// <summary>Runs a coroutine to its next yield; an exception ends only that coroutine.</summary>
        internal void Step(Coroutine c)
        {
            bool more;
            // The yielded value is ignored, so every coroutine resumes on the next frame, even
            // after yielding WaitForSeconds, unlike Unity, which honours the wait.
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Console.Error.WriteLine(e); more = false; }
            if (!more) coroutines.Remove(c);
        }

        internal void Enable()
        {
            if (!awoken) { awoken = true; Call("Awake"); }
            if (!this || !gameObject.activeInHierarchy) return;
            enabledCalled = true;
            Call("OnEnable");
        }

        internal void Disable()
        {
            if (!enabledCalled) return;
            enabledCalled = false;
            Call("OnDisable");
            coroutines.Clear();
        }

        internal override Component Copy()
        {
            MonoBehaviour copy = (MonoBehaviour)base.Copy();
            copy.awoken = copy.started = copy.enabledCalled = false;
            copy.coroutines = new List<Coroutine>();
            return copy;
        }

        /// <summary>Calls an engine message such as Awake or Update, private ones and a base class's too;
        /// an exception is printed to stderr.</summary>
        internal void Call(string message)
        {
            MethodInfo m = FindMethod(GetType(), message);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
        }

        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = found;
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
    }

    public static class Application
    {
        internal static bool quitCalled;
        /// <summary>
        /// Only sets the flag that EngineHost.QuitCalled reads, unlike Unity, where Quit shuts the
        /// running player down.
        /// </summary>
        public static void Quit() { quitCalled = true; }
    }

    public enum KeyCode { None, T }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        /// <summary>Rotates about z, then x, then y (degrees), as the engine does.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            double rad = Math.PI / 360;
            double sx = Math.Sin(x * rad), cx = Math.Cos(x * rad), sy = Math.Sin(y * rad), cy = Math.Cos(y * rad);
            double sz = Math.Sin(z * rad), cz = Math.Cos(z * rad);
            return new Quaternion
            {
                x = (float)(sx * cy * cz + cx * sy * sz),
                y = (float)(cx * sy * cz - sx * cy * sz),
                z = (float)(cx * cy * sz - sx * sy * cz),
                w = (float)(cx * cy * cz + sx * sy * sz),
            };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out float v) ? v : 0; }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    /// <summary>Nothing is rendered here, so a canvas renderer holds no material.</summary>
    public class CanvasRenderer : Component
    {
        public Material GetMaterial() { return null; }
    }
}
