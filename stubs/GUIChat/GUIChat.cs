// Stand-in for the chat client component GUIChat: no chat server; Connect() logs the name it
// connects under as "[GUIChat] connected as <name>", nothing more.
using UnityEngine;

public class GUIChat : MonoBehaviour
{
    /// <summary>The name to connect under; set before Connect().</summary>
    public string UserName { get; set; }

    public void Connect()
    {
        Debug.Log("[GUIChat] connected as " + UserName);
    }
}
