/*
 * Plays one emoticon's frame animation on an image for about three seconds, then hides itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EmoticonPlay : MonoBehaviour
{
    [SerializeField]
    private Image m_image;

    private List<Sprite> m_listSprite;
    private Coroutine m_coroutine;

    public EmoticonPlay() { }

    public void Play(eEmoticon emoticon)
    {
        m_listSprite = EmoticonManager.Instance.DicEmoticonSprites[emoticon];
        // The object is activated first because Unity cannot start coroutines on an inactive
        // object.
        gameObject.SetActive(true);

        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
        }

        m_coroutine = StartCoroutine(PlayEmo(3f));
    }

    private IEnumerator PlayEmo(float second)
    {
        var beginTime = Time.timeSinceLevelLoad;

        // Time is checked only after each full cycle, so four frames give 0.8 s cycles and the
        // animation ends at 3.2 s.
        while (Time.timeSinceLevelLoad - beginTime <= second)
        {
            foreach (var sprite in m_listSprite)
            {
                m_image.sprite = sprite;
                m_image.SetNativeSize();

                yield return new WaitForSeconds(0.2f);
            }
        }

        gameObject.SetActive(false);
    }
}
