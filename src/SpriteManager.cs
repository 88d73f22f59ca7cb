/*
 * Singleton that lasts across scene loads and exposes background and shop-button sprite lists set
 * in the inspector. The first instance registers itself, and any later copy destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour {

    private static SpriteManager _instance = null;
    public static SpriteManager Instance { get { return _instance; } }

    private static bool callOnce = false;

    [SerializeField]
    private List<Sprite> m_backgrounds;
    public List<Sprite> Backgrounds
    {
        get
        {
            // Returns the serialized list itself, so changes made by callers alter the shared
            // list.
            return m_backgrounds;
        }
    }

    [SerializeField]
    private List<Sprite> m_buttonShops;
    public List<Sprite> ButtonShops
    {
        get
        {
            return m_buttonShops;
        }
    }

    void Awake()
    {
        if (!callOnce)
        {
            DontDestroyOnLoad(gameObject);
            callOnce = true;
            _instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

}
