/*
 * Plays background music on this object's AudioSource and one-shot effects on _soundSource, and
 * keeps a single instance alive across scene loads. Music and effect volumes are stored in
 * PlayerPrefs under "musicVolume" and "soundVolume", default 1, and are saved on every change. The
 * switch methods flip a volume between 0 and full and dispatch events whose Target string, such as
 * "EnableMusic", AnaliticManager logs.
 */
using UnityEngine;

using Norveren;
using Norveren.Event;

public class SoundManager : SceneComponent
{
    private const float MAX_MUSIC_VOLUME = 1f;

    public const string ON_CHANGE_SOUND_VOLUME = "on_change_sound";
    public const string EVENT_ON_MUSIC_SWITCH = "on_music_switch";
    public const string EVENT_ON_SOUND_SWITCH = "on_sound_switch";

    protected static SoundManager instance;

    public float musicVolume;
    public float soundsVolume;

    [SerializeField]
    private AudioSource _soundSource;

    public AudioClip loseClip;
    public AudioClip loseSecondModeClip;

    void Awake()
    {
        DontDestroyOnLoad(this.transform.gameObject);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // A later scene's copy hands its clip to the surviving instance, which restarts playback
        // only if the clip differs. The copy then destroys itself, so music continues across loads
        // unless the new scene brings a different clip.
        if (instance != null && instance != this)
        {
            if (instance.GetComponent<AudioSource>().clip != GetComponent<AudioSource>().clip)
            {
                instance.GetComponent<AudioSource>().clip = GetComponent<AudioSource>().clip;
                instance.GetComponent<AudioSource>().Play();
            }

            Destroy(this.gameObject);
        }
        else
        {
            instance = this;
            // The saved music volume is applied before playback starts.
            musicVolume = this.GetMusicVolume();
            instance.GetComponent<AudioSource>().volume = musicVolume;
            instance.GetComponent<AudioSource>().Play();
            GetComponent<AudioSource>().volume = musicVolume;
            this.soundsVolume = this.GetSoundsVolume();
        }
    }

    /// <summary>
    /// Only swaps the clip. Nothing plays until Play is called, for example through ProceedMusic
    /// when the source is idle.
    /// </summary>
    public void SetAudioClip(AudioClip newClip)
    {
        GetComponent<AudioSource>().clip = newClip;
    }
    
    public static SoundManager GetInstance() {
        return instance;
    }

    public void SetMusicVolume(float volume)
    {
        PlayerPrefs.SetFloat("musicVolume", volume);
        PlayerPrefs.Save();
        musicVolume = volume;
        GetComponent<AudioSource>().volume = musicVolume;
    }

    public void SetSoundsVolume(float volume)
    {
        PlayerPrefs.SetFloat("soundVolume", volume);
        PlayerPrefs.Save();
        soundsVolume = volume;
    }

    public float GetSoundsVolume()
    {
        return PlayerPrefs.GetFloat("soundVolume", 1f);
    }

    public float GetMusicVolume()
    {
        return PlayerPrefs.GetFloat("musicVolume", 1f);
    }

    public void SwitchMusicPlaying()
    {
        // A volume at or below 0.09 counts as off and switches to full, full switches to 0, and
        // anything in between, such as 0.5, switches to full. The event is dispatched before the
        // new volume is saved.
        if (this.GetMusicVolume() <= 0.09f)
        {
            this.Dispatch(EVENT_ON_MUSIC_SWITCH, new GameEvent("EnableMusic"));
            this.SetMusicVolume(MAX_MUSIC_VOLUME);
        }
        else if (this.GetMusicVolume() >= MAX_MUSIC_VOLUME)
        {
            this.Dispatch(EVENT_ON_MUSIC_SWITCH, new GameEvent("DisableMusic"));
            this.SetMusicVolume(0f);
        }
        else
        {
            this.Dispatch(EVENT_ON_MUSIC_SWITCH, new GameEvent("EnableMusic"));
            this.SetMusicVolume(MAX_MUSIC_VOLUME);
        }
    }
    public void SwitchSoundsPlaying()
    {
        // Same toggle as music but with 0.91 as the on threshold, so 0.95 switches off. Here the
        // volume is saved before both events, and ON_CHANGE_SOUND_VOLUME carries the int 1 or 0 as
        // Target.
        if (this.GetSoundsVolume() <= 0.09f)
        {
            this.SetSoundsVolume(1f);
            GameEvent evt = new GameEvent();
            evt.Target = 1;

            this.Dispatch(ON_CHANGE_SOUND_VOLUME, evt);
            this.Dispatch(EVENT_ON_SOUND_SWITCH, new GameEvent("EnableSound"));
        }
        else if (this.GetSoundsVolume() >= 0.91f)
        {
            this.SetSoundsVolume(0f);
            GameEvent evt = new GameEvent();
            evt.Target = 0;

            this.Dispatch(ON_CHANGE_SOUND_VOLUME, evt);
            this.Dispatch(EVENT_ON_SOUND_SWITCH, new GameEvent("DisableSound"));
        }
        else
        {
            this.SetSoundsVolume(1f);
            GameEvent evt = new GameEvent();
            evt.Target = 1;

            this.Dispatch(ON_CHANGE_SOUND_VOLUME, evt);
            this.Dispatch(EVENT_ON_SOUND_SWITCH, new GameEvent("EnableSound"));
        }
    }

    public void StopMusic() {
        GetComponent<AudioSource>().Stop();
    }

    public void PauseMusic() {
        GetComponent<AudioSource>().Pause();
    }

    public void ProceedMusic() {
        if (!GetComponent<AudioSource>().isPlaying) {
            GetComponent<AudioSource>().Play();
        }
    }

    public void PlayOneShotAudio(AudioClip audioClip, float delay = 0) {
        // The volume is read from PlayerPrefs on each call, and each call restarts the single
        // effect source with the new clip.
        _soundSource.volume = GetSoundsVolume();
        _soundSource.clip = audioClip;
        _soundSource.PlayDelayed(delay);
    }

    public void StopSound() {
        _soundSource.Stop();
    }
}
