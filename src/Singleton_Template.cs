/*
 * A MonoBehaviour singleton: Instance creates an object holding the one T on first use and keeps
 * it across scene loads.
 */
using UnityEngine;

public class Singleton_Template<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance = null;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                _instance = go.AddComponent<T>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }
}
