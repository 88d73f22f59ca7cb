/*
 * One entry of the avatar panel: shows its avatar texture and a highlight while selected.
 * AvatarManager instantiates it, names it after the avatar key and wires its Button.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarEntry : MonoBehaviour
{
    [SerializeField]
    private RawImage m_imgAvatar;

    [SerializeField]
    private GameObject m_highlight;

    public bool Select
    {
        set { m_highlight.SetActive(value); }
    }

    public void SetAvatar(Texture2D texture)
    {
        m_imgAvatar.texture = texture;
    }
}
