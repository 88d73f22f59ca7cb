/*
 * Fills the name field from the saved nickname. On Enter or a button event it connects the GUIChat
 * component using that nickname and then disables itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GUIChat))]
public class ChatConnect : MonoBehaviour
{
    public GUIChat chatNewComponent;

    public InputField idInput;

    // The nickname is loaded from this key as PlayerPrefsString.
    private const string NickNamePlayerPrefsKey = "NickName";

    public void Start()
    {
        chatNewComponent = FindObjectOfType<GUIChat>();

        string prefsName = PlayerPrefs.GetString(NickNamePlayerPrefsKey);
        if (!String.IsNullOrEmpty(prefsName))
        {
            idInput.text = prefsName;
        }
    }

    public void EndEditOnEnter()
    {
        // The key check means that ending the edit in another way, such as clicking elsewhere,
        // does not start chat.
        if (Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.KeypadEnter))
        {
            StartChat();
        }
    }

    //Call this method from button events to make this component "actually" work.
    public void StartChat()
    {
        //Using prefs to load name.
        string prefsName = PlayerPrefs.GetString(NickNamePlayerPrefsKey);
        // The name is read from PlayerPrefs, not from idInput, so text typed into the field is
        // used only if it was saved under NickName.
        chatNewComponent.UserName = prefsName;
        chatNewComponent.Connect();

        this.enabled = false;
    }
}
