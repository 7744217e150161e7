/*
 * Gives each MonoBehaviour subclass T a scene instance found on demand. Instance searches with
 * FindObjectOfType when nothing is cached or the cached object was destroyed, and it logs an error
 * and returns null when none exists. IsThereInstance runs the same search without logging.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    protected static T instance;
    public static T Instance {
        get {
            if (instance == null) {
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null) {
                    Debug.LogError("An instance of " + typeof(T) +
                        " is needed in the scene, but there is none.");
                }
            }

            return instance;
        }
    }

    public static bool IsThereInstance() {
        if (instance == null) 
            instance = (T)FindObjectOfType(typeof(T));
        return instance != null;
    }
}
