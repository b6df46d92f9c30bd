using UnityEngine;

/// <summary>
/// The background music and sound effects. There is no audio device here: it keeps the state
/// and logs a line for each sound it plays. The mutes are kept in PlayerPrefs like the other settings.
/// </summary>
public class Audio : MonoBehaviour
{
    static Audio instance;

    float bgmVolume = 1f;
    float sfxVolume = 1f;

    /// <summary>
    /// Mutes are read from and written to PlayerPrefs on every access, so they persist across
    /// sessions. Volumes live in memory only and start at 1.
    /// </summary>
    public bool muteBgm
    {
        get
        {
            return PlayerPrefs.GetInt("MuteBgm", 0) == 1;
        }
        private set
        {
            PlayerPrefs.SetInt("MuteBgm", value ? 1 : 0);
        }
    }

    public bool muteSfx
    {
        get
        {
            return PlayerPrefs.GetInt("MuteSfx", 0) == 1;
        }
        private set
        {
            PlayerPrefs.SetInt("MuteSfx", value ? 1 : 0);
        }
    }

    public static Audio Manager
    {
        get
        {
            if (!instance)
            {
                instance = (Audio)FindObjectOfType(typeof(Audio));
            }
            if (!instance)
            {
                instance = new GameObject("AudioManager").AddComponent<Audio>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    public void PlayTrack(string track)
    {
        // Nothing is logged while muted.
        if (!muteBgm)
            Debug.Log("Music: " + track + " (volume " + bgmVolume + ")");
    }

    public void PlaySfx(string sfx)
    {
        if (!muteSfx)
            Debug.Log("Sound: " + sfx + " (volume " + sfxVolume + ")");
    }

    public void UpdateBgmVolume(float volume)
    {
        // Not range-checked; the value only appears in the log line.
        bgmVolume = volume;
    }

    public void UpdateSfxVolume(float volume)
    {
        sfxVolume = volume;
    }

    public void MuteAllBgm(bool mute)
    {
        muteBgm = mute;
    }

    public void MuteAllSfx(bool mute)
    {
        muteSfx = mute;
    }
}
