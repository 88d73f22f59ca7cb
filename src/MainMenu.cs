/*
 * Runs the home screen: the panel slides in and out horizontally with LeanTween, and each mode
 * button sets up the shared GridMap and NetworkPhoton singletons (board size, block array, lives,
 * scores, visible UI and lastPlayMode) before a match. The online AI modes and the post-tutorial
 * offline 10x10 mode go through WatchAdsScreen, which calls back a WithAds handler; setup runs
 * only when it passes true. Show reads the play mode of the last match from CongratPopup so that,
 * once the slide-in ends, only that mode's medals refresh. Facebook callbacks wired in Awake
 * update the login button, avatar and name field. Players who have not finished the tutorial skip
 * the menu and go straight into offline 10x10.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Facebook.Unity;


/// <summary>
/// Holds a score, a map string and three tile strings; the array starts with three null entries.
/// </summary>
internal class SavedMap{
    public int score;
    public string map;
    public string[] firstThreeTile = new string[3];
}

public class MainMenu : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recently awakened menu is the one other classes reach.
    /// </summary>
    private static MainMenu _instance = null;
    public static MainMenu Instance { get { return _instance; } }

    [SerializeField] RectTransform m_title;
    [SerializeField] GameObject m_buttonResetRating;
    [SerializeField] RawImage m_imgAvatar;
    [SerializeField] GameObject m_btnLoginFB;

    public GameObject btnAIScore,btnAIKiller,ruleScore,ruleKiller,noInternetView,DisconnectedView;
    [SerializeField] GameObject nonameView;

    public List<ChangeMedal> listChangeMedal;
    /// <summary>
    /// Set elsewhere and read once, after the next slide-in finishes, then cleared.
    /// </summary>
    public bool isLevelUp,isLevelDown;
    /// <summary>
    /// Captured in Show so the tween callback and PlayLevelUpEffect refresh only the medals of the
    /// mode just played.
    /// </summary>
    private ePlayMode medalPlayMode;

    void Awake() {
        _instance = this;
        if (AvatarManager.Instance != null) {
            AvatarManager.Instance.UpdateAvatar();
        }
        // These static FBHelper callbacks are overwritten here, so this menu becomes their single
        // receiver.
        FBHelper.LoadProfileSuccessCallback = OnLoadFBProfileSuccess;
        FBHelper.LoginSuccessCallback = OnLoginFBSuccess;

        // iOS push notifications are allowed only once the tutorial is done.
        NotificationManager.Instance.canPushNotifyIOS += Instance_canPushNotifyIOS;
    }

    bool Instance_canPushNotifyIOS() {
        return LocalPlayerProfile.Instance.DoneTutorial;
    }

    void Start() {
        transform.position = Vector3.zero;

        foreach (var changeMedal in Instance.listChangeMedal) {
            changeMedal.UpdateMedal();
        }

        UpdateBackground();

        m_buttonResetRating.SetActive(Debug.isDebugBuild);

        if (!LocalPlayerProfile.Instance.DoneTutorial) {
            var beginPos = transform.position;
            // Starts off-screen to the left at twice the panel width (a width of 1080 gives x =
            // -2160), the same offset Hide tweens to, so a later Show slides it back to 0.
            beginPos.x = -GetComponent<RectTransform>().rect.width * 2f;
            transform.position = beginPos;

            OnChooseOffline();
        }
    }

    public void UpdateBackground () {
        // CurrentMap must be a valid index into Backgrounds.
        GetComponent<Image> ().sprite = SpriteManager.Instance.Backgrounds [LocalPlayerProfile.Instance.CurrentMap];
    }

    public void OnShop_Clicked () {
        ShopView.Instance.Show ();
    }

    public void Show () {
        CheckDRM();
        LocalPlayerProfile.Instance.FirstPlay = true;

        GridMap.Instance.DisableBackKey();
        // Read before the mode is cleared below, because the completion callback runs 0.5 s later.
        medalPlayMode = CongratPopup.Instance.currentPlayMode;
        GridMap.Instance.lastPlayMode = ePlayMode.NONE;

        // Level-up waits a further 0.5 s and passes true to UpdateMedal; level-down refreshes at
        // once. If both flags are set, only the level-up branch runs and isLevelDown stays set.
        LeanTween.moveX(GetComponent<RectTransform>(), 0f, 0.5f).setOnComplete(() => {
            if (isLevelUp){
                StartCoroutine(PlayLevelUpEffect());

                isLevelUp = false;
            }
            else if(isLevelDown){
                foreach (var changeMedal in listChangeMedal) {
                    if (changeMedal.playMode != medalPlayMode) continue;
                    changeMedal.UpdateMedal();
                }

                isLevelDown = false;
            }
        });

        // The rating prompt opens at once, alongside the slide-in rather than after it.
        if (LocalPlayerProfile.Instance.CheckCanShowRating()) {
            RatingScreen.Instance.Show ();
        }
    }

    IEnumerator PlayLevelUpEffect() {
        yield return new WaitForSeconds(0.5f);

        foreach (var changeMedal in listChangeMedal) {
            if (changeMedal.playMode != medalPlayMode) continue;
                changeMedal.UpdateMedal(true);
        }
    }

    public void Hide () {
        var parentRect = GetComponent<RectTransform> ();

        // Hides the matchmaking loading view only once the panel is fully off-screen.
        LeanTween.moveX (parentRect, -parentRect.rect.width * 2f, 0.5f).setOnComplete (() => {
            NetworkPhoton.Instance.loadingView.SetActive (false);
        });
    }

    public void OnPlay_Clicked () {
        // The AI object is active only after SetupAIGetScore or SetupAIKiller, so this opening
        // (three AI tiles, turn 1, a full turn timer, room search count reset) runs only for AI
        // matches.
        if(NetworkPhoton.Instance.AI.activeSelf){
            GridMap.Instance.countPlaceTileAI = 3;

            GridMap.Instance.PlaceTileOnMapAI();
            
            GridMap.turnBase = 1;
            NetworkPhoton.remainingTimeInTurn= NetworkPhoton.Instance.timeTurnDuration;
            NetworkPhoton.countFindRoom = 0;
        }
        SoundManager.Instance.PlayEffect (SoundManager.Effect.GAME_START);
        GridMap.Instance.isEndGame = false;
        Hide ();
    }

    public void OnRating_Clicked () {
        Utils.RateGame();
    }

    public void OnResetRating_Clicked () {
        // Debug-only, because its button is shown only in development builds.
        LocalPlayerProfile.Instance.NextRate = 0;
        LocalPlayerProfile.Instance.PlayCount = 0;
    }


    /// <summary>
    /// Called by WatchAdsScreen; the default false does nothing. The connect call runs before the
    /// name and network checks, so OnOKNoNameView disconnects again.
    /// </summary>
    public void OnChooseAIGetScoreWithAds(bool isSuccess = false){
        if(isSuccess){
            RpsDemoConnect.Instance.ApplyUserIdAndConnect();

            if(RpsDemoConnect.Instance.InputField == null || string.IsNullOrEmpty(RpsDemoConnect.Instance.InputField.text)){
                nonameView.SetActive(true);
                return;
            }
            if(Application.internetReachability == NetworkReachability.NotReachable){
                noInternetView.SetActive(true);
                return;
            } 
            // BoardSize is static and must be set before blockOnMap is allocated from it.
            GridMap.BoardSize = 10;
            GridMap.Instance.blockOnMap = new GameObject[GridMap.BoardSize, GridMap.BoardSize];
            GridMap.Instance.lastPlayMode = ePlayMode.AI_SCORE;
            // Score mode shows the victory bar, gives both sides lifeGetScore lives and starts
            // both scores at totalScore.
            GridMap.Instance.victoryBar.SetActive(true);

            ruleKiller.SetActive(false);
            ruleScore.SetActive(true);

            NetworkPhoton.Instance.loadingView.SetActive(true);
            NetworkPhoton.Instance.uiAITurn.gameObject.SetActive(true);
            NetworkPhoton.Instance.uiOffline.gameObject.SetActive(false);

            NetworkPhoton.Instance.currentLife = NetworkPhoton.Instance.lifeGetScore;
            NetworkPhoton.Instance.currentOpponentLife = NetworkPhoton.Instance.lifeGetScore;
            
            NetworkPhoton.Instance.scoreHost = NetworkPhoton.Instance.totalScore;
            NetworkPhoton.Instance.scoreGuest = NetworkPhoton.Instance.totalScore;
            
            GridMap.Instance.SetupLife();

            GridMap.Instance.ResetGridMap();
        }
    }
    public void OnChooseAIGetScore(){
        WatchAdsScreen.Instance.Show(OnChooseAIGetScoreWithAds);
    }

    public void SetupAIGetScore(){
        // Integer Random.Range excludes its upper bound, so this picks 0 or 1.
        NetworkPhoton.playerTurnWhenStartMatch = Random.Range(0, 2);
        NetworkPhoton.Instance.AI.SetActive(true);

        CalculateValueMap.Instance.countGetScorePlayer = NetworkPhoton.Instance.totalScore;
        CalculateValueMap.Instance.countGetScoreAI = NetworkPhoton.Instance.totalScore;

        AvatarManager.Instance.RandomAvatarAI();
    }

    /// <summary>
    /// Same flow as the score mode, but both sides get lifeKiller lives, the victory bar is hidden
    /// and scores are left untouched.
    /// </summary>
    public void OnChooseAIKillerWithAds(bool isSuccess = false){
        if(isSuccess){
            RpsDemoConnect.Instance.ApplyUserIdAndConnect();

            if(RpsDemoConnect.Instance.InputField == null || string.IsNullOrEmpty(RpsDemoConnect.Instance.InputField.text)){
                nonameView.SetActive(true);
                return;
            }
            if(Application.internetReachability == NetworkReachability.NotReachable){
                noInternetView.SetActive(true);
                return;
            } 
            GridMap.BoardSize = 10;
            GridMap.Instance.blockOnMap = new GameObject[GridMap.BoardSize, GridMap.BoardSize];
            GridMap.Instance.lastPlayMode = ePlayMode.AI_KILL;

            ruleKiller.SetActive(true);
            ruleScore.SetActive(false);

            NetworkPhoton.Instance.loadingView.SetActive(true);
            NetworkPhoton.Instance.uiAITurn.gameObject.SetActive(true);
            NetworkPhoton.Instance.uiOffline.gameObject.SetActive(false);

            NetworkPhoton.Instance.currentLife = NetworkPhoton.Instance.lifeKiller;
            NetworkPhoton.Instance.currentOpponentLife = NetworkPhoton.Instance.lifeKiller;
            GridMap.Instance.victoryBar.SetActive(false);

            GridMap.Instance.SetupLife();

            GridMap.Instance.ResetGridMap();
        }
    }
    public void OnChooseAIKiller(){
        WatchAdsScreen.Instance.Show(OnChooseAIKillerWithAds);
    }

    public void SetupAIKiller(){
        NetworkPhoton.playerTurnWhenStartMatch = Random.Range(0, 2);
        NetworkPhoton.Instance.AI.SetActive(true);
        AvatarManager.Instance.RandomAvatarAI();
    }

    public void OnChooseOfflineAds(bool isSuccess = false){
        if(isSuccess){
            GridMap.BoardSize = 10;
            GridMap.Instance.isRevive = false;
            GridMap.Instance.blockOnMap = new GameObject[GridMap.BoardSize, GridMap.BoardSize];
            // Offline modes use -1 here, while the AI modes choose 0 or 1.
            NetworkPhoton.playerTurnWhenStartMatch = -1;
            NetworkPhoton.Instance.uiAITurn.gameObject.SetActive(false);
            NetworkPhoton.Instance.AI.SetActive(true);
            NetworkPhoton.Instance.uiOffline.gameObject.SetActive(true);
            // Toggled on and then off, the AI object ends inactive, so OnPlay_Clicked skips the AI
            // opening.
            NetworkPhoton.Instance.AI.SetActive(false);
            GridMap.Instance.lastPlayMode = ePlayMode.OFFLINE_10x10;

            GridMap.Instance.ResetGridMap();
            GridMap.Instance.SetupSupportMap();
            // Offline modes hide the menu themselves and add the support map, unlike the online AI
            // modes.
            Hide ();
        }
    }
    public void OnChooseOffline () {
        // Tutorial players skip the ad screen and start offline at once.
        if(!LocalPlayerProfile.Instance.DoneTutorial){
            OnChooseOfflineAds(true);
        }else{
            WatchAdsScreen.Instance.Show(OnChooseOfflineAds);
        }
    }

    /// <summary>
    /// Same setup as offline 10x10 but on an 8x8 board and with no ad gate.
    /// </summary>
    public void OnChooseOffline8x8(){
        GridMap.BoardSize = 8;
        GridMap.Instance.isRevive = false;
        GridMap.Instance.blockOnMap = new GameObject[GridMap.BoardSize, GridMap.BoardSize];

        NetworkPhoton.playerTurnWhenStartMatch = -1;
        NetworkPhoton.Instance.uiAITurn.gameObject.SetActive(false);
        NetworkPhoton.Instance.AI.SetActive(true);
        NetworkPhoton.Instance.uiOffline.gameObject.SetActive(true);
        NetworkPhoton.Instance.AI.SetActive(false);
        GridMap.Instance.lastPlayMode = ePlayMode.OFFLINE_8x8;

        GridMap.Instance.ResetGridMap();
        GridMap.Instance.SetupSupportMap();
        Hide ();
    }

    public void OnCancel(){
        NetworkPhoton.Instance.loadingView.SetActive(false);
        GridMap.Instance.lastPlayMode = ePlayMode.NONE;
        // Clearing the mode to NONE also stops OnOKDisconnected from recording a loss later.
        PhotonNetwork.Disconnect();
    }

    
    public void OnOKNoConnect(){
        noInternetView.SetActive(false);
    }

    public void OnOKDisconnected(){
        // Restores normal time in case play was paused when the connection dropped.
        Time.timeScale = 1f;

        if(GridMap.Instance.lastPlayMode != ePlayMode.NONE){

            // AI_KILL records a killer loss; every other mode except NONE, offline ones included,
            // records a get-score loss.
            if (GridMap.Instance.lastPlayMode == ePlayMode.AI_KILL){
                DataManager.instance.AddLoseAIKiller ();
            }else{
                DataManager.instance.AddLoseAIGetScore ();
            }
        }
        DisconnectedView.SetActive(false);
        StartCoroutine(GridMap.Instance.OnGameOverOnline(false, false));
    }

    public void OnOKNoNameView(){
        PhotonNetwork.Disconnect();
        nonameView.SetActive(false);
    }

    public void OnLoginFB_Clicked () {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            noInternetView.SetActive (true);
        } else {
            CoreManager.Instance.loginFacebook ();
        }
    }

    void OnLoginFBSuccess () {
        m_btnLoginFB.gameObject.SetActive (false);
    }

    void OnLoadFBProfileSuccess () {
        AvatarManager.Instance.SetAvatarFB (FBHelper.MyFBProfileData.ProfileTexture as Texture2D);

        string UserName = FBHelper.MyFBProfileData.Name;

        // Names longer than 12 characters are cut to their first 12, so a 15-character name loses
        // its last three.
        if (UserName.Length > 12) {
            UserName = UserName.Substring (0, 12);
        }
        RpsDemoConnect.Instance.InputField.text = UserName;
    }

    public void OnAvatar_Clicked () {
        AvatarManager.Instance.Show ();
    }

    public void UpdateAvatar (bool isAvatarFB) {
        m_imgAvatar.texture = AvatarManager.Instance.CurrentAvatar;
        // A Facebook avatar turns off the image's Button so it stops responding to clicks; passing
        // false never turns it back on.
        if (isAvatarFB) {
            m_imgAvatar.GetComponent<Button> ().enabled = false;
        }
    }

    void InitCallback () {
        if (FB.IsInitialized) {
            // Reports app activation only if the Facebook SDK finished initializing.
            FB.ActivateApp ();
        } else {
            Debug.Log ("Failed to Initialize the Facebook SDK");
        }
    }


    void OnApplicationQuit () {
        GameAnalyticsSDK.GameAnalytics.NewProgressionEvent (GameAnalyticsSDK.GAProgressionStatus.Complete, "Game End"); 
		FB.LogAppEvent("End Game");
    }

    public void CheckDRM () {
        // The result is only logged; play goes on either way.
        if (CoreManager.Instance.CheckDRM()) {
            Debug.Log("DEVLOG - DRM OK");
        }
        else{
            Debug.Log("DEVLOG - DRM NOT OK");

        }
    }
}
