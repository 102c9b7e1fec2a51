/*
 * Plain stand-in for the game's utility library: a singleton behaviour whose Instance is set when
 * the object wakes.
 */
using UnityEngine;

namespace Zorro.Core
{
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T Instance { get; private set; }

        protected virtual void Awake() { Instance = (T)this; }
    }
}
