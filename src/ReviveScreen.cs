/*
 * Offers a second chance through a rewarded ad. The panel centers and hides itself in Awake, and
 * both closing the panel and a successful ad set GridMap's isRevive before GridMap continues.
 */
using UnityEngine;

public class ReviveScreen : MonoBehaviour
{
    private static ReviveScreen _instance;
    public static ReviveScreen Instance
    {
        get
        {
            return _instance;
        }
    }

    void Awake()
    {
        _instance = this;
        transform.localPosition = Vector3.zero;
        gameObject.SetActive(false);
    }

    public void OnClose()
    {
        GridMap.Instance.isRevive = true;
        GridMap.Instance.OnCloseRevieveView();
    }
    public void ReviveMe(bool isSuccess)
    {
        if(isSuccess)
        {
            GridMap.Instance.isRevive = true;
            gameObject.SetActive(false);
            GridMap.Instance.Revive();
        }
    }

    public void OnRevive_Clicked()
    {
        // Registered before the ad is shown, so its result reaches ReviveMe; a false result leaves
        // the panel open.
        CoreManager.Instance.setRewardAdsCallback(ReviveMe);
        CoreManager.Instance.showRewardedAds();
    }
}
