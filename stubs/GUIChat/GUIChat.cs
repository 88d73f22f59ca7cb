// Stand-in for the chat client component GUIChat: no chat server; Connect() records the user as
// connected under UserName (ConnectedUserName) and logs it as "[GUIChat] ...". Without a name it is refused.
using UnityEngine;

public class GUIChat : MonoBehaviour
{
    /// <summary>The name to connect under; set before Connect().</summary>
    public string UserName { get; set; }

    /// <summary>The name the chat is connected under, null while not connected.</summary>
    public string ConnectedUserName { get; private set; }

    public void Connect()
    {
        if (string.IsNullOrEmpty(UserName))
        {
            Debug.Log("[GUIChat] connect refused: no user name");
            return;
        }
        ConnectedUserName = UserName;
        Debug.Log("[GUIChat] connected as " + UserName);
    }
}
