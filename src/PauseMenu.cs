/*
 * Pause overlay. Start records the background alpha and a button position 70% of the panel height
 * below centre, then deactivates the object. Show fades the background in and springs the buttons
 * up; Hide reverses this, then parks the panel off-screen and deactivates it. The back key is
 * routed to Hide.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour {
	private static PauseMenu _instance;
	public static PauseMenu Instance { get { return _instance; } }

    [SerializeField] Image m_imageSound;
    [SerializeField] Sprite m_spriteSoundOn, m_spriteSoundOff;
	[SerializeField] RectTransform m_mainButtons;

	Vector2 m_beginButtonsPos;
	float m_bgAlpha;
	bool m_isHiding;

	private void Awake () {
		_instance = this;

		// Makes the device back key close the pause menu.
		GetComponent<BackKeyHandler> ().SetDelegate (Hide);
	}

	private void Start () {
		m_beginButtonsPos = new Vector2 (0, -GetComponent<RectTransform>().rect.height * 0.7f);
		m_bgAlpha = GetComponent<Image> ().color.a;

		gameObject.SetActive (false);
	}

    public void Show () {
        gameObject.SetActive (true);
		GetComponent<RectTransform> ().anchoredPosition = Vector3.zero;
		m_mainButtons.anchoredPosition = m_beginButtonsPos;

		StartCoroutine (Utils.FadeAlpha (GetComponent<Image> (), 0.1f, m_bgAlpha, .2f));
		LeanTween.moveY (m_mainButtons, 0, 0.5f).setEaseOutBack();
    }

    public void Hide () {
		// Stops a second Hide, such as a double back press, from restarting the 0.5 s tween before
		// it ends.
		if (m_isHiding) return;
		m_isHiding = true;

		StartCoroutine (Utils.FadeAlpha (GetComponent<Image> (), m_bgAlpha, 0.1f, 0.2f, 0.3f));
		LeanTween.moveY (m_mainButtons, m_beginButtonsPos.y, 0.5f).setEaseInBack().setOnComplete (() => {
			var parentRect = GetComponent<RectTransform> ();
			// Parks the panel two widths right and one height down, out of view until Show resets
			// it to zero.
			parentRect.anchoredPosition = new Vector3 (parentRect.rect.width * 2f, -parentRect.rect.height, 0);
			gameObject.SetActive (false);
			m_isHiding = false;
		});
    }

    public void OnHome_Clicked () {
        Hide ();
        MainMenu.Instance.Show ();
    }

    public void OnTheme_Clicked () {
        ShopView.Instance.Show ();
    }
	 
    public void OnReplay_Clicked () {
		// Replay clears the saved map before rebuilding the grid.
		GridMap.Instance.ResetSavedMap();
		GridMap.Instance.ResetGridMap();

		Hide();
    }

	public void OnResume_Clicked(){
		Hide();
	}

	public void OnSound_Clicked(){
		SoundManager.Instance.MuteEffect = !SoundManager.Instance.MuteEffect;

    	// Keeps the icon in step with the toggled mute state.
    	m_imageSound.sprite = SoundManager.Instance.MuteEffect ? m_spriteSoundOff : m_spriteSoundOn;
	}
}
