/*
 * Confirmation panel for surrendering to the AI. OnSurrender opens it, and No or Hide closes it.
 * Yes closes it, turns off the AI object, deducts the surrender penalty for the last play mode,
 * then starts the online game-over coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// player surrender mean defeat let AI win
/// </summary>
public class SurrenderPanel : MonoBehaviour
{
    public static SurrenderPanel Instance;
    public GameObject surPanel;

    void Awake()
    {
        Instance = this;
    }

    public void OnSurrender() //khi thua button
    {
        surPanel.SetActive(true);
    }

    /// <summary>
    /// call when press Yes
    /// </summary>
    public void OnYes()
    {
        surPanel.SetActive(false);
        NetworkPhoton.Instance.AI.SetActive(false);
        // AI_SCORE takes the score penalty; any other last mode takes the killer penalty.
        if (GridMap.Instance.lastPlayMode == ePlayMode.AI_SCORE)
        {
            DataManager.instance.SubPointSurrenderGetScore();
        }
        else
        {
            DataManager.instance.SubPointSurrenderKiller();
        }
        StartCoroutine(GridMap.Instance.OnGameOverOnline(false,true));
    }

    public void OnNo()
    {
        surPanel.SetActive(false);
    }

    public void OnHide()
    {
        surPanel.SetActive(false);
    }
}
