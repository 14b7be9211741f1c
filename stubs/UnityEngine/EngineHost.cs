// Not the engine's: the host side of the stand-in engine (see Object.cs), the part the engine
// player plays. It runs frames, sets the build's scenes, presses keys, tells whether
// Application.Quit was called and clears the world between tests.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitCalled { get { return Application.quitCalled; } }

        /// <summary>The build's scenes by name; the first becomes the active one.</summary>
        public static void SetBuildScenes(params string[] names)
        {
            SceneManager.buildScenes.Clear();
            SceneManager.buildScenes.AddRange(names);
            SceneManager.activeScene = names.Length > 0 ? names[0] : "";
        }

        /// <summary>The key counts as pressed during the next frame.</summary>
        public static void PressKey(KeyCode key) { Input.pressed.Add(key); }

        /// <summary>One frame: Start where it has not run, Update, coroutines resume, LateUpdate.</summary>
        public static void RunFrame()
        {
            // Coroutines started during this frame wait for the next one.
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            List<KeyValuePair<MonoBehaviour, MonoBehaviour.Coroutine>> waiting = new List<KeyValuePair<MonoBehaviour, MonoBehaviour.Coroutine>>();
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is MonoBehaviour mb)
                        {
                            behaviours.Add(mb);
                            foreach (MonoBehaviour.Coroutine co in mb.coroutines) waiting.Add(new KeyValuePair<MonoBehaviour, MonoBehaviour.Coroutine>(mb, co));
                        }

            foreach (MonoBehaviour mb in behaviours)
                if (!mb.started && Live(mb)) { mb.started = true; mb.Call("Start"); }
            foreach (MonoBehaviour mb in behaviours)
                if (Live(mb)) mb.Call("Update");
            foreach (KeyValuePair<MonoBehaviour, MonoBehaviour.Coroutine> w in waiting)
                if (Live(w.Key) && w.Key.coroutines.Contains(w.Value)) w.Key.Step(w.Value);
            foreach (MonoBehaviour mb in behaviours)
                if (Live(mb)) mb.Call("LateUpdate");
            Input.pressed.Clear();
        }

        static bool Live(MonoBehaviour mb) { return mb && mb.gameObject.activeInHierarchy; }

        /// <summary>Destroys every object and resets the engine's statics.</summary>
        public static void Clear()
        {
            foreach (GameObject go in GameObject.all.ToArray())
                if (go.transform.parent == null) Object.Destroy(go);
            GameObject.all.Clear();
            Time.timeScale = 1;
            Application.quitCalled = false;
            Input.pressed.Clear();
            SetBuildScenes();
        }
    }
}
