/*
 * Audio singleton that lasts across scene loads. The first instance builds an effect-to-clip
 * lookup from the inspector list, and any later copy destroys itself. PlayEffect plays on the
 * effect source. PlayTimeEnd plays the TIME_END clip on a separate timer source, and MuteEffect
 * mutes only the effect source.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour {

    private static SoundManager _instance = null;
    public static SoundManager Instance { get { return _instance; } }

    /// <summary>
    /// The flag is static and never cleared, so only the first SoundManager ever created becomes
    /// Instance.
    /// </summary>
    private static bool callOnce = false;

    public enum Effect
    {
        CLICK,
        GAMEOVER,
        PUT,             //PUT SUCCESS
        SCORE_HORIZONTAL,
        SCORE_VERTICAL,
        SCORE_BOTH,
        GAME_START,
        BRICK_FREEZE,
        WIN_ONLINE,
        END_TURN,
        TIME_END,
        LEVEL_UP,
    }

    [System.Serializable]
    public class AudioModel
    {
        public Effect name;
        public AudioClip audioClip;
    }

    public AudioSource m_audioSourceEffect;
    public AudioSource m_audioSourceTimer;

    [SerializeField]
    private List<AudioModel> m_listAudio;

    private Dictionary<Effect, AudioClip> m_audioClips;

    void Awake()
    {
        if(!callOnce)
        {
            callOnce = true;
            DontDestroyOnLoad(gameObject);
            _instance = this;

            //init dictionnary
            m_audioClips = new Dictionary<Effect, AudioClip>();
            foreach (AudioModel model in m_listAudio)
            {
                // If two entries share a name, the later one replaces the earlier one.
                m_audioClips[model.name] = model.audioClip;
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlayEffect(Effect effect)
    {
        AudioClip clip;
        // An effect with no clip assigned is skipped silently.
        if(m_audioClips.TryGetValue(effect, out clip))
        {
            m_audioSourceEffect.PlayOneShot(clip);
        }
    }

    public void PlayTimeEnd()
    {
        AudioClip clip;
        if (m_audioClips.TryGetValue(Effect.TIME_END, out clip))
        {
            // The timer source is separate from the effect source, so MuteEffect does not silence
            // this clip.
            m_audioSourceTimer.PlayOneShot(clip);
        }
    }

    public bool MuteEffect
    {
        get
        {
            return m_audioSourceEffect.mute;
        }
        set
        {
            m_audioSourceEffect.mute = value;
        }
    }
}
