/*
 * Combines brightness factors from any number of Controller handles into one value and writes it
 * to a material's "_Brightness" float. Each Controller owns at most one node (an id mapped to a
 * factor) in the singleton. LateUpdate first drains ids queued by finalized Controllers and then,
 * if anything changed, applies the product of all factors clamped to 0–2. The object is shown when
 * the first node is added and hidden when the last one is removed.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Baidu.VR
{
    public class Brightness : Singleton2<Brightness>
    {
        public Material mMat;

        void Awake()
        {
            // The value is not used; only the access to Instance matters here.
            Brightness instance = Brightness.Instance;
            // The material is looked up in order: a child Renderer's material, then a
            // CanvasRenderer's material, then a child lookup by Material type.
            if(mMat == null)
            {
                Renderer renderer = GetComponentInChildren<Renderer>();
                if(renderer != null)
                {
                    mMat = renderer.material;
                }

                if(mMat == null)
                {
                    CanvasRenderer cRenderer = GetComponentInChildren<CanvasRenderer>();
                    if (cRenderer != null)
                    {
                        mMat = cRenderer.GetMaterial();
                    }

                    if(mMat == null)
                    {
                        mMat = GetComponentInChildren<Material>();
                    }
                }
            }
        }

        void Start()
        {
            // The object starts hidden unless a node was added before Start. Show() makes it visible
            // when the first node is added.
            if (_brightnessNodes == null || _brightnessNodes.Count == 0)
                gameObject.SetActive(false);
        }

        void LateUpdate()
        {
            // Queued removals are handled first, so the apply step below already sees the reduced
            // node set.
            CheckRemoved();

            if (_brightnessChanged)
            {
                ApplyBrightness();
                // The flag is cleared only after applying, so every AddNode, RemoveNode or
                // SetBrightness since the last frame is reflected.
                _brightnessChanged = false;
            }
        }

        // Called from a controller's finalizer, on the finalizer thread, so the list is locked here
        // and in CheckRemoved.
        private void AddRemoveIndex(int index)
        {
            // The lock is the same one CheckRemoved takes on the main thread while it drains this
            // list.
            lock (this)
            {
                if (RemoveIndex == null)
                {
                    RemoveIndex = new List<int>();
                }
                RemoveIndex.Add(index);
            }
        }
        private void CheckRemoved()
        {
            lock (this)
            {
                if (RemoveIndex != null && RemoveIndex.Count > 0)
                {
                    if(_brightnessNodes != null)
                    {
                        // RemoveNode hides the object once the last node is gone.
                        foreach (int index in RemoveIndex) 
                        {
                            // RemoveNode returns false for an id that is no longer present, so ids
                            // that were already removed or queued twice do nothing.
                            RemoveNode(index);
                        }
                    }
                    RemoveIndex.Clear();
                }
            }
        }

        void Show()
        {
            this.gameObject.SetActive(true);
        }

        void Hide()
        {
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Ids start at 1; Controller treats any id above 0 as registered and -1 as none.
        /// </summary>
        int _nextNodeId = 1;
        Dictionary<int, float> _brightnessNodes = new Dictionary<int, float>();

        /// <summary>
        /// Filled from Controller finalizers and drained in CheckRemoved, both under lock(this).
        /// </summary>
        List<int> RemoveIndex = new List<int>();

        int AddNode(float brightness)
        {
            // Show() runs only when the set goes from empty to one node.
            if (_brightnessNodes == null)
            {
                _brightnessNodes = new Dictionary<int, float>();
                Show();
            }
            else if(_brightnessNodes.Count == 0)
            {
                Show();
            }

            // The counter stays on the id it returns; the next call steps past it because that id
            // is then a key. For example, with ids 1 and 2 in use and the counter at 1, this loop
            // stops at 3 and returns 3.
            while (_brightnessNodes.ContainsKey(_nextNodeId))
            {
                _nextNodeId++;
            }

            _brightnessNodes[_nextNodeId] = brightness;
            _brightnessChanged = true;
            return _nextNodeId;
        }

        bool RemoveNode(int id)
        {
            // Only an id that was actually removed marks a change; removing the last node also
            // hides the object.
            if (_brightnessNodes != null && _brightnessNodes.Remove(id))
            {
                _brightnessChanged = true;
                if (_brightnessNodes.Count == 0)
                    Hide();
                return true;
            }
            return false;
        }

        bool ContainsNode(int id)
        {
            if (_brightnessNodes != null && _brightnessNodes.ContainsKey(id))
            {
                return true;
            }

            return false;
        }

        bool SetBrightness(int id, float brightness)
        {
            // An unknown id returns false, which makes Controller.Brightness register a new node
            // instead.
            if (_brightnessNodes != null && _brightnessNodes.ContainsKey(id))
            {
                _brightnessNodes[id] = brightness;
                _brightnessChanged = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A handle to one node. id -1 means it holds none; setting Brightness on such a handle
        /// registers a new node.
        /// </summary>
        public class Controller
        {
            int id = -1;
            float brightness = 1.0f;

            public Controller() { id = -1; brightness = 1.0f; }

            public Controller(float brightness) { Show(brightness); }

            /// <summary>
            /// The finalizer runs off the main thread, so it only queues the id; LateUpdate removes
            /// the node later.
            /// </summary>
            ~Controller() { if (id > 0 && Singleton2<Brightness>.IsInstanceValid) Singleton2<Brightness>.Instance.AddRemoveIndex(id); }

            public bool Valid
            {
                get
                {
                    if (id > 0 && Singleton2<Brightness>.Instance.ContainsNode(id))
                        return true;
                    // If the node is gone, the stale id is dropped so the next Brightness
                    // assignment registers a new node.
                    id = -1;
                    return false;
                }
            }

            public float Brightness
            {
                get { return brightness; }
                set
                {
                    // A registered handle updates its node in place. An unregistered one, or one
                    // whose node has vanished, gets a new id from AddNode: a fresh Controller with
                    // id -1 setting 0.5 gets id 1 on an empty set.
                    if (id > 0 && Singleton2<Brightness>.Instance.SetBrightness(id, value))
                    {
                        if (brightness != value)
                            brightness = value;
                    }
                    else
                    {
                        id = Singleton2<Brightness>.Instance.AddNode(value);
                        brightness = value;
                    }
                }
            }
            public void Show(float brightness = 1.0f)
            {
                Brightness = brightness;
            }

            public void Hide()
            {
                // The node is removed only while the singleton is still valid; the handle is reset
                // either way.
                if (id > 0 && Singleton2<Brightness>.IsInstanceValid) Singleton2<Brightness>.Instance.RemoveNode(id);
                id = -1;
                brightness = 1.0f;
            }
        }
        public static Controller GetController() { return new Controller(); }

        public static Controller GetController(float brightness) { return new Controller(brightness); }

        /// <summary>
        /// Starts true so the first LateUpdate applies a value even before any node is added.
        /// </summary>
        bool _brightnessChanged = true;

        /// <summary>
        /// Factors multiply, and any factor at or below 0 forces 0. For example, 0.5 and 3 give
        /// 1.5, 1.2 and 2 give 2.4, which is clamped to 2, and no nodes at all give 1.
        /// </summary>
        public void ApplyBrightness()
        {
            float brightness = 1.0f;
            if (_brightnessNodes != null)
            {
                foreach (KeyValuePair<int, float> entry in _brightnessNodes)
                {
                    if (entry.Value <= 0.0f)
                    {
                        brightness = 0.0f;
                        break;
                    }
                    else
                    {
                        brightness *= entry.Value;
                    }
                }
            }

            if (mMat != null)
            {
                mMat.SetFloat("_Brightness", Mathf.Clamp(brightness, 0f, 2f));
            }
        }
    }
}
