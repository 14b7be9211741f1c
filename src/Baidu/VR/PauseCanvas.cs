using UnityEngine;
using UnityEngine.UI;

namespace Baidu.VR
{
    /// <summary>
    /// The canvas shown while the lesson is paused, with the pause text.
    /// </summary>
    public class PauseCanvas : Singleton2<PauseCanvas>
    {
        public Text mText;

        void Awake()
        {
            // Registers while the canvas is still active: a hidden one is not found by Instance.
            PauseCanvas instance = Instance;
        }

        public void SetText(string text)
        {
            if (mText)
            {
                mText.text = text;
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
