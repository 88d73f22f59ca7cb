// Stand-in for the chat client component GUIChat: no chat server;
// Connect() records the user as connected under UserName (ConnectedUserName, IsConnected) and logs it
// as "[GUIChat] ...".
using UnityEngine;

public class GUIChat : MonoBehaviour
{
    /// <summary>The name to connect under; set before Connect().</summary>
    public string UserName { get; set; }

    /// <summary>The name the chat is connected under, null while not connected.</summary>
    public string ConnectedUserName { get; private set; }

    public bool IsConnected { get { return ConnectedUserName != null; } }

    /// <summary>Connects under UserName; an empty name is refused and leaves the component not connected.</summary>
    public void Connect()
    {
        if (string.IsNullOrEmpty(UserName))
        {
            Debug.Log("[GUIChat] connect refused: no user name");
            return;
        }
        if (ConnectedUserName == UserName)
        {
            Debug.Log("[GUIChat] already connected as " + UserName);
            return;
        }
        if (ConnectedUserName != null)
            Debug.Log("[GUIChat] disconnected " + ConnectedUserName);
        ConnectedUserName = UserName;
        Debug.Log("[GUIChat] connected as " + UserName);
    }
}
