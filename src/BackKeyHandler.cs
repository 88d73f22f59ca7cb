/*
 * Registers one back-key callback with BackKeyManager while this component is enabled and removes
 * it when the component is disabled. As a result, the handler enabled most recently sits at the
 * end of the shared list that the manager runs.
 */
using System;
using UnityEngine;

public class BackKeyHandler : MonoBehaviour
{
    public Action m_delegate = null;

    void OnEnable()
    {
        if (BackKeyManager.Instance == null)
        {
            return;
        }

        if (m_delegate != null)
        {
            // Removing before adding keeps a single copy of the delegate and moves it to the end,
            // so it becomes the one that Escape runs.
            BackKeyManager.Instance.listAction.Remove(m_delegate);
            BackKeyManager.Instance.listAction.Add(m_delegate);
        }
    }

    void OnDisable()
    {
        if (BackKeyManager.Instance == null)
        {
            return;
        }

        BackKeyManager.Instance.listAction.Remove(m_delegate);
    }

    public void SetDelegate(Action pDelegate)
    {
        if (BackKeyManager.Instance == null)
        {
            return;
        }

        m_delegate = pDelegate;

        // A disabled component is not registered here, and OnEnable registers it later.
        if (enabled)
        {
            if (!BackKeyManager.Instance.listAction.Contains(m_delegate))
            {
                BackKeyManager.Instance.listAction.Add(m_delegate);
            }
        }
    }
}
