// Part of the plain stand-in for the Unity engine (see Object.cs).
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Toggle : MonoBehaviour
    {
        public bool isOn;
    }

    public class Dropdown : MonoBehaviour
    {
        internal readonly List<string> options = new List<string>();
        public int value;
        public void AddOptions(List<string> options) { this.options.AddRange(options); }
    }
}
