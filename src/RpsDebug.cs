/*
 * Shows Photon's detailed connection state on a button's text every frame while a toggle flag is
 * on, and blanks that text when it is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class RpsDebug : MonoBehaviour
{
    [SerializeField]
    private Button ConnectionDebugButton;

    public bool ShowConnectionDebug = false;

    public void ToggleConnectionDebug()
    {
        this.ShowConnectionDebug = !this.ShowConnectionDebug;
    }

    public void Update()
    {
        if (this.ShowConnectionDebug)
        {
            // The first Text component found under the button is used as the label.
            this.ConnectionDebugButton.GetComponentInChildren<Text>().text = PhotonNetwork.connectionStateDetailed.ToString();
        }
        else
        {
            this.ConnectionDebugButton.GetComponentInChildren<Text>().text = string.Empty;
        }
    }

}
