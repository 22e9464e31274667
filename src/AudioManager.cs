/*
 * Plays named audio clips through a scene-persistent singleton that owns its own AudioSource
 * components. In Awake the first instance builds a name-to-entry dictionary from the inspector
 * list and creates three kinds of source: one looping music source, one source for looping
 * effects, and a growable pool for one-shot effects. Any later instance destroys itself. Play
 * looks an entry up by name, picks its volume and pitch (optionally randomized), and routes music,
 * looping effects and one-shots to their own sources. Each volume it sets is master volume times
 * category volume from SettingsManager times the entry's base volume, and UpdateVolumes reapplies
 * that product after settings change.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioEntry
{
    public enum AudioType
    {
        Music,
        SFX
    }
        
    [SerializeField]
    public AudioType Type;

    [SerializeField]
    public AudioClip Clip;

    [SerializeField]
    public bool IsPlaying;

    [SerializeField]
    public bool IsLoop;

    /// <summary>
    /// When set, Play replaces Pitch with a uniform value between RandomPitchMin and
    /// RandomPitchMax; UseRandomVolume does the same for Volume with the volume bounds, so the
    /// fixed value is replaced rather than offset.
    /// </summary>
    [SerializeField]
    public bool UseRandomPitch;
    [SerializeField]
    public bool UseRandomVolume;

    [Range(0f, 1f)]
    [SerializeField]
    public float Volume = 1.0f;

    [Range(-3f, 3f)]
    [SerializeField]
    public float Pitch = 1.0f;

    [Range(-3f, 3f)]
    [SerializeField]
    public float RandomPitchMin = 0.95f;

    [Range(-3f, 3f)]
    [SerializeField]
    public float RandomPitchMax = 1.05f;

    [Range(0f, 1f)]
    [SerializeField]
    public float RandomVolumeMin = 0.95f;

    [Range(0f, 1f)]
    [SerializeField]
    public float RandomVolumeMax = 1.05f;

    /// <summary>
    /// Parameterless constructor used for new list elements and by ResetAudioEntryDefaults; it sets
    /// the same values as the field initializers.
    /// </summary>
    public AudioEntry()
    {
        Volume = 1.0f;
        Pitch = 1.0f;
        RandomPitchMin = 0.95f;
        RandomPitchMax = 1.05f;
        RandomVolumeMin = 0.95f;
        RandomVolumeMax = 1.05f;
    }

    /// <summary>
    /// Sets only type and clip; the other fields keep their initializer values (volume and pitch 1,
    /// random bounds 0.95 to 1.05).
    /// </summary>
    public AudioEntry(AudioType type, AudioClip clip)
    {
        Type = type;
        Clip = clip;
        IsPlaying = false;
    }
}


/// <summary>
/// Pairs a lookup name with its entry so the list can be edited in the inspector; Name becomes the
/// dictionary key in InitializeMusicClips.
/// </summary>
[System.Serializable]
public class AudioEntryPair
{
    public string Name;
    public AudioEntry AudioEntry = new AudioEntry();
}

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; other code calls Play and the stop methods through
    /// it.
    /// </summary>
    public static AudioManager Instance;

    [Header("Audio Clips")]
    [SerializeField]
    public List<AudioEntryPair> MusicClipPairs = new List<AudioEntryPair>();
    /// <summary>
    /// Holds entries of both types keyed by pair name and is built once in Awake, so later edits to
    /// MusicClipPairs are not seen until InitializeMusicClips runs again.
    /// </summary>
    Dictionary<string, AudioEntry> MusicClips = new Dictionary<string, AudioEntry>();

    private AudioSource musicSource;
    private AudioSource sfxSource;

    [Header("SFX Pool")]
    [SerializeField] private int sfxPoolInitialSize = 8;
    private readonly List<AudioSource> sfxPool = new List<AudioSource>();

    /// <summary>
    /// The entries last started on the music and looping-effect sources; ResumeMusic and StopMusic
    /// treat currentMusicEntry as the marker that music was started, and UpdateVolumes uses the
    /// base volumes to rebuild the product.
    /// </summary>
    AudioEntry currentMusicEntry;
    AudioEntry currentSfxEntry;
    float currentMusicBaseVolume = 1.0f; // before volume settings
    float currentSfxBaseVolume = 1.0f;  // before volume settings

    [ContextMenu("Reset Audio Entry Defaults")]
    private void ResetAudioEntryDefaults()
    {
        // Replaces each non-null entry with a fresh one, which also clears its clip and resets its
        // type, not only the volume and pitch values.
        foreach (var pair in MusicClipPairs)
        {
            if (pair.AudioEntry != null)
            {
                pair.AudioEntry = new AudioEntry();
            }
        }
        Debug.Log("Reset default values for all audio entries.");
    }

    void Awake()
    {
        // Only the first instance initializes; a second one, such as one arriving with a new
        // scene, removes its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            InitializeMusicClips();

            SetupAudioSources();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void SetupAudioSources()
    {
        // Music source (looping)
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.playOnAwake = false;

        // Primary SFX source
        sfxSource = gameObject.AddComponent<AudioSource>();
        // Play later sets this source's loop flag to true for looping effects, so it is not
        // limited to one-shots.
        sfxSource.loop = false;
        sfxSource.playOnAwake = false;

        // Initialize pool with some reusable sources
        InitializeSfxPool();
    }

    // Create a small pool of AudioSources for non-looping SFX
    private void InitializeSfxPool()
    {
        // Pre-creates sfxPoolInitialSize sources on this GameObject; with a size of 0 the pool
        // starts empty and GetFreeSfxSource adds sources on demand.
        for (int i = 0; i < sfxPoolInitialSize; i++)
        {
            var src = gameObject.AddComponent<AudioSource>();
            src.playOnAwake = false;
            src.loop = false;
            sfxPool.Add(src);
        }
    }

    // Get a free AudioSource from pool (or create a new one)
    private AudioSource GetFreeSfxSource()
    {
        // find first not playing
        for (int i = 0; i < sfxPool.Count; i++)
        {
            // Returns the first idle source in list order; the pool only grows, and sources added
            // here are never removed.
            if (!sfxPool[i].isPlaying)
                return sfxPool[i];
        }

        // expand pool if all are busy
        var newSrc = gameObject.AddComponent<AudioSource>();
        newSrc.playOnAwake = false;
        newSrc.loop = false;
        sfxPool.Add(newSrc);
        return newSrc;
    }

    void InitializeMusicClips()
    {
        MusicClips.Clear();
        foreach (var pair in MusicClipPairs)
        {
            // With duplicate names the first pair in list order wins, and pairs with a null entry
            // are skipped.
            if (!MusicClips.ContainsKey(pair.Name) && pair.AudioEntry != null)
            {
                MusicClips.Add(pair.Name, pair.AudioEntry);
            }
        }
    }

    public void Play(string name)
    {
        // An unknown name or an entry with no clip falls through to the warning below and plays
        // nothing.
        if (MusicClips.TryGetValue(name, out AudioEntry entry) && entry.Clip != null)
        {
            // Determine volume and pitch (with optional random offsets)
            float finalVolume = entry.Volume;
            float finalPitch = entry.Pitch;

            if (entry.UseRandomVolume)
            {
                // With the default bounds this yields a fresh value between 0.95 and 1.05 on each
                // call.
                finalVolume = Random.Range(entry.RandomVolumeMin, entry.RandomVolumeMax);
            }

            if (entry.UseRandomPitch)
            {
                finalPitch = Random.Range(entry.RandomPitchMin, entry.RandomPitchMax);
            }

            // Play as music (looping, single channel)
            if (entry.Type == AudioEntry.AudioType.Music)
            {
                // Starting music replaces whatever the single music source was playing; the
                // entry's IsLoop flag is not read because this source loops from setup.
                currentMusicEntry = entry;
                currentMusicBaseVolume = finalVolume;
                musicSource.clip = entry.Clip;
                musicSource.pitch = finalPitch;
                musicSource.volume = SettingsManager.Instance.MasterVolume *
                                     SettingsManager.Instance.MusicVolume *
                                     currentMusicBaseVolume;
                musicSource.Play();
            }
            // Play as SFX (looping -> sfxSource, oneshot -> pooled sources)
            else if (entry.Type == AudioEntry.AudioType.SFX)
            {
                // Looping effects share the single sfxSource, so starting one replaces any loop
                // already on it.
                if (entry.IsLoop)
                {
                    currentSfxEntry = entry;
                    currentSfxBaseVolume = finalVolume;
                    sfxSource.clip = entry.Clip;
                    sfxSource.loop = true;
                    sfxSource.pitch = finalPitch;
                    sfxSource.volume = SettingsManager.Instance.MasterVolume *
                                       SettingsManager.Instance.SFXVolume *
                                       currentSfxBaseVolume;
                    sfxSource.Play();
                }
                else
                {
                    // Use a pooled source to allow multiple one-shots simultaneously
                    var src = GetFreeSfxSource();
                    src.loop = false;
                    src.pitch = finalPitch;
                    src.volume = SettingsManager.Instance.MasterVolume *
                                 SettingsManager.Instance.SFXVolume *
                                 finalVolume;
                    src.PlayOneShot(entry.Clip);
                }
            }
        }
        else
        {
            Debug.LogWarning($"Audio clip '{name}' not found.");
        }
    }

    public void PauseMusic()
    {
        // Pausing leaves currentMusicEntry set, which is what lets ResumeMusic continue the same
        // clip.
        if (musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }

    public void ResumeMusic()
    {
        // The entry check keeps ResumeMusic from acting once StopMusic has cleared the entry.
        if (!musicSource.isPlaying && currentMusicEntry != null)
        {
            musicSource.UnPause();
        }
    }

    public void StopMusic()
    {
        // Paused music counts too, so a later ResumeMusic cannot restart it.
        if (musicSource.isPlaying || currentMusicEntry != null)
        {
            musicSource.Stop();
            currentMusicEntry = null;
        }
    }

    public void StopSFX()
    {
        // Acts only while the looping source is playing, and only then is currentSfxEntry cleared.
        if (sfxSource.isPlaying)
        {
            sfxSource.Stop();
            currentSfxEntry = null;
        }
    }
    public void StopAllOneShotSFX()
    {
        for (int i = 0; i < sfxPool.Count; i++)
        {
            // only stop non-looping pooled SFX, leave looping SFX running
            if (sfxPool[i].isPlaying && !sfxPool[i].loop)
            {
                sfxPool[i].Stop();
            }
        }
    }

    public void UpdateVolumes()
    {
        // Tracked music, paused or playing, keeps its entry volume; with none the source gets
        // settings volume only, and Play sets the full product again when music next starts.
        if (musicSource != null && currentMusicEntry != null)
        {
            musicSource.volume = SettingsManager.Instance.MasterVolume *
                                 SettingsManager.Instance.MusicVolume *
                                 currentMusicBaseVolume;
        }
        else if (musicSource != null)
        {
            musicSource.volume = SettingsManager.Instance.MasterVolume *
                                 SettingsManager.Instance.MusicVolume;
        }

        if (sfxSource != null)
        {
            // Without a playing looping entry the source gets the settings product only; Play sets
            // the full product again when a loop starts.
            if (sfxSource.isPlaying && currentSfxEntry != null && currentSfxEntry.IsLoop)
            {
                sfxSource.volume = SettingsManager.Instance.MasterVolume *
                                   SettingsManager.Instance.SFXVolume *
                                   currentSfxBaseVolume;
            }
            else
            {
                sfxSource.volume = SettingsManager.Instance.MasterVolume *
                                   SettingsManager.Instance.SFXVolume;
            }
        }
    }
}
