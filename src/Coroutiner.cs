/*
 * Runs coroutines for code that is not a MonoBehaviour (FBHelper) on one object of its own,
 * created on first use and kept across scene loads.
 */
using System.Collections;
using UnityEngine;

public class Coroutiner : MonoBehaviour
{
    private static Coroutiner _instance = null;

    public static new Coroutine StartCoroutine(IEnumerator routine)
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("Coroutiner");
            _instance = go.AddComponent<Coroutiner>();
            DontDestroyOnLoad(go);
        }
        return ((MonoBehaviour)_instance).StartCoroutine(routine);
    }
}
