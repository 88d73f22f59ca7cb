/*
 * Singleton registry that lets other components pick a random happy or sad emoticon and fetch its
 * animation frames. Awake copies the inspector-set frame lists into a dictionary keyed by
 * emoticon, which EmoticonPlay reads when it plays.
 */
using System.Collections.Generic;
using UnityEngine;

public class EmoticonManager : MonoBehaviour
{
    private static EmoticonManager _instance;

    public List<eEmoticon> listHappy;
    public List<eEmoticon> listSad;

    [SerializeField]
    private List<EmoticonSprites> listEmoticonSprites;

    private Dictionary<eEmoticon, List<Sprite>> m_dicEmoticonSprites = new Dictionary<eEmoticon, List<Sprite>>();

    public static EmoticonManager Instance
    {
        get
        {
            return _instance;
        }
    }

    public EmoticonManager()
    {
        listHappy = new List<eEmoticon>()
        {
            eEmoticon.HAPPY,
            eEmoticon.LOVE
        };

        listSad = new List<eEmoticon>()
        {
            eEmoticon.ANGRY,
            eEmoticon.SAD,
            eEmoticon.THINKING
        };
    }

    public eEmoticon RandomEmoHappy()
    {
        // The int overload of Random.Range excludes its upper bound, so any index from 0 to
        // Count-1 can be picked. An empty list would throw.
        return listHappy[UnityEngine.Random.Range(0, listHappy.Count)];
    }

    public eEmoticon RandomEmoSad()
    {
        return listSad[UnityEngine.Random.Range(0, listSad.Count)];
    }

    private void Awake()
    {
        _instance = this;

        foreach (var item in listEmoticonSprites)
        {
            // If two entries share an emoticon, the later one replaces the earlier.
            m_dicEmoticonSprites[item.name] = item.listSprite;
        }
    }

    public Dictionary<eEmoticon, List<Sprite>> DicEmoticonSprites
    {
        get
        {
            return m_dicEmoticonSprites;
        }
    }

    [System.Serializable]
    public class EmoticonSprites
    {
        public eEmoticon name;
        public List<Sprite> listSprite;
    }
}
