/*
 * Fades an Image's alpha over time. FadeIn and FadeOut set a per-second rate and a starting alpha,
 * Update applies the rate each frame, and Show snaps the image to fully visible or hidden.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class FadingImage : MonoBehaviour
{
    private Image m_image;
    private float m_speed;

    public FadingImage()
    {
    }

    Image Image
    {
        get
        {
            if (m_image == null)
            {
                m_image = GetComponent<Image>();
            }
            return m_image;
        }
    }

    float Alpha
    {
        get { return Image.color.a; }
        set
        {
            // Clamping lets Update's bound check end the fade exactly at 0 or 1.
            float alpha = Mathf.Clamp(value, 0, 1);
            Color color = Image.color;
            color.a = alpha;
            Image.color = color;
        }
    }

    void Update()
    {
        if (m_speed != 0)
        {
            Alpha += (m_speed * Time.deltaTime);
            if (Alpha <= 0 || Alpha >= 1)
            {
                m_speed = 0;
            }
        }
    }

    public void FadeIn(float time)
    {
        // The rate is the reciprocal of the duration, so a time of 0.5 changes alpha by 2 per
        // second.
        m_speed = 1 / time;
        Alpha = 0;
    }

    public void FadeOut(float time)
    {
        m_speed = -1 / time;
        Alpha = 1;
    }

    public void Show(bool isShowed)
    {
        Alpha = isShowed ? 1 : 0;
        m_speed = 0;
    }
}
