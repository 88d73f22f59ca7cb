/*
 * Shows the medal image for one play mode. UpdateMedal looks up the medal config for playMode and
 * hides the object when there is none. Otherwise it picks the sprite by medal id and either sets
 * it at once or hands it to ChangeMedalEffect with a level-up sound. Pressing and releasing opens
 * and closes ProcessMedalPanel at this object's position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChangeMedal : MonoBehaviour
{
    public List<Sprite> lsSpriteMedal;

    [SerializeField]
    private ChangeMedalEffect m_changeMedalEffect;

    public ePlayMode playMode;

    public void UpdateMedal(bool showEffect = false)
    {
        ConfigMedalData medal = ConfigManager.configMedal.GetConfigByMode(playMode);
        if (medal != null)
        {
            gameObject.SetActive(true);
            // Medal ids start at 1, so id 1 maps to lsSpriteMedal[0]; the list needs as many
            // sprites as the highest id.
            Sprite medalSprite = lsSpriteMedal[medal.id - 1];
            Image imgComp = GetComponent<Image>();
            if (showEffect)
            {
                SoundManager.Instance.PlayEffect(SoundManager.Effect.LEVEL_UP);
                // The effect assigns the sprite and hides this image itself, so no direct
                // assignment happens on this path.
                m_changeMedalEffect.PlayChangeEffect(medalSprite, imgComp);
            }
            else
            {
                imgComp.sprite = medalSprite;
                imgComp.SetNativeSize();
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void OnMouseDown_Event()
    {
        ProcessMedalPanel.Instance.Show(playMode, transform.position);
    }

    public void OnMouseUp_Event()
    {
        ProcessMedalPanel.Instance.Hide();
    }
}
