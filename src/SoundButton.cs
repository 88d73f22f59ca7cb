/*
 * Makes a Button play its chosen SoundManager effect on every click.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundButton : MonoBehaviour
{
    [SerializeField]
    private SoundManager.Effect SoundName;

    void Start()
    {
        Button bt = GetComponent<Button>();
        if (bt != null)
        {
            bt.onClick.AddListener(() => { SoundManager.Instance.PlayEffect(SoundName); });
        }
    }
}
