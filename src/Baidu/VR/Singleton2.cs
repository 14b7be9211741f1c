using UnityEngine;

namespace Baidu.VR
{
    /// <summary>
    /// One registered instance of T: the registered one while it lives, else the first live T in the
    /// scene, else a new GameObject holding a T.
    /// </summary>
    public class Singleton2<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = FindObjectOfType<T>();
                    if (mInstance == null)
                    {
                        mInstance = new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return mInstance;
            }
        }

        public static bool IsInstanceValid
        {
            get { return mInstance != null; }
        }

        /// <summary>
        /// Drops the registration when this is the registered instance.
        /// </summary>
        public void Destroy()
        {
            if (mInstance == this)
            {
                mInstance = null;
            }
        }
    }
}
