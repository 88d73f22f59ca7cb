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
                GameObject gambj = new GameObject(typeof(T).Name);
                _instance = gambj.AddComponent<T>();
                DontDestroyOnLoad(gambj);
            }
            return _instance;
        }
    }
}
