/*
 * A lazily created singleton that survives scene loads and treats listAction as a stack. On Escape
 * it plays a click sound and runs only the last registered action.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackKeyManager : MonoBehaviour
{
    public List<Action> listAction = new List<Action>();
    private static bool applicationIsQuitting = false;
    private static BackKeyManager _instance = null;

    public static BackKeyManager Instance
    {
        get
        {
            // Once OnDestroy has run, this returns null instead of creating a new object, so
            // handlers that are disabled during shutdown do not create a fresh manager.
            if (applicationIsQuitting)
            {
                return null;
            }
            if (_instance == null)
            {
                GameObject go = new GameObject("BackKeyManager");
                _instance = go.AddComponent<BackKeyManager>();
                DontDestroyOnLoad(go);
            }
            return _instance;
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // An empty list means Escape does nothing.
            if (listAction.Count <= 0)
            {
                return;
            }
            Action temp = listAction[listAction.Count - 1];
            // A null entry at the top of the list consumes the key press, and earlier entries are
            // not tried.
            if (temp != null)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.CLICK);
                temp();
            }
        }
    }

    void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
