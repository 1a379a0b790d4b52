using UnityEngine;

namespace Evvezo.Utils
{
    public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
    {
        /// <summary>
        /// The one in the scene, or null.
        /// </summary>
        public static T instance
        {
            get { return FindObjectOfType<T>(); }
        }

        /// <summary>
        /// The one in the scene, or a new one on its own GameObject.
        /// </summary>
        public static T Instance
        {
            get
            {
                var found = instance;
                if (found == null)
                {
                    found = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                return found;
            }
        }
    }
}
