/*
 * Generic singleton base. It caches the first object of type T that Unity finds, and looks it up
 * on the first read while the cache is null. The setter and Reget replace the cached value.
 */
using UnityEngine;

public class SingletonScript<T> : MonoBehaviour where T : class
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                // The result stays null if no such object exists in the loaded scenes, so the
                // search is repeated on the next read.
                _instance = FindObjectOfType(typeof(T)) as T;
            }
            return _instance;
        }
        
        set
        {
            _instance = value;
        }
    }

    public static void Reget()
    {
        // Forces a fresh search, for example after the scene has changed.
        _instance = FindObjectOfType(typeof(T)) as T;
    }
}
