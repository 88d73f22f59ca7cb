/*
 * Animates a medal change over a target Image. The target gets the new sprite but stays hidden
 * while a separate copy shrinks from 2x to 1x in 0.5 s. Particles then play for 0.8 s, after which
 * the target is shown again and this effect object hides itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ChangeMedalEffect : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem m_effect;

    [SerializeField]
    private Image m_imageMedal;

    public void PlayChangeEffect(Sprite sprite, Image callbackImage)
    {
        //show effect
        callbackImage.sprite = sprite;
        callbackImage.SetNativeSize();
        // The target stays disabled until HideAfter re-enables it, so the scaling copy is the only
        // visible medal meanwhile.
        callbackImage.enabled = false;
        gameObject.SetActive(true);

        m_imageMedal.sprite = sprite;
        m_imageMedal.SetNativeSize();
        m_imageMedal.transform.localScale = new Vector3(2, 2, 1);
        LeanTween.scale(m_imageMedal.gameObject, Vector3.one, 0.5f).setEaseInBack().setOnComplete(()=> {
            //play effect
            m_effect.gameObject.SetActive(true);
            m_effect.Play();
            // The coroutine belongs to this object, which must stay active for the 0.8 s or the
            // target image is never re-enabled.
            StartCoroutine(HideAfter(0.8f, callbackImage));
        });
    }

    private IEnumerator HideAfter(float second, Image callbackImage)
    {
        yield return new WaitForSeconds(second);
        m_effect.Stop();
        callbackImage.enabled = true;
        gameObject.SetActive(false);
    }
}
