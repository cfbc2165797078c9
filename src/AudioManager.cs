using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;
    public bool IsSoundOn { get; private set; } = true;

    [Header("Mixer Settings")]
    // Drag your specific MixerGroup (e.g., "SFX" or "Master") here in the Inspector!
    public AudioMixer newAudioMixer;
    public AudioMixerGroup masterGroup; 

    [Header("Pool Settings")]
    [SerializeField] private int poolSize = 30;
    private List<AudioSource> sourcePool;
    private GameObject poolContainer;

    private void Awake()
    {
        // A second AudioManager destroys its own object, yet this Awake still goes on to build a
        // pool under it.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);

        InitializePool();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            ToggleSound(!IsSoundOn);
        }
    }

    private void InitializePool()
    {
        sourcePool = new List<AudioSource>();
        poolContainer = new GameObject("AudioPool");
        poolContainer.transform.SetParent(transform);

        for (int i = 0; i < poolSize; i++)
        {
            GameObject go = new GameObject("AudioSource_" + i);
            go.transform.SetParent(poolContainer.transform);
            
            AudioSource source = go.AddComponent<AudioSource>();
            
            // Ensure the source knows it should use your Mixer
            if (masterGroup != null)
            {
                source.outputAudioMixerGroup = masterGroup;
            }

            // Defaults only; PlaySound overwrites spatial blend, distances and rolloff on every
            // use.
            source.spatialBlend = 1f; // 3D Sound
            source.playOnAwake = false;
            source.minDistance = 2f;
            source.maxDistance = 50f;
            source.rolloffMode = AudioRolloffMode.Linear; // Linear is better for local games
            
            // Inactive means free: GetAvailableSource picks the first source whose object is not
            // active in the hierarchy.
            go.SetActive(false);
            sourcePool.Add(source);
        }
    }

    public void ToggleSound(bool isOn)
    {
        IsSoundOn = isOn;
        if (newAudioMixer != null)
        {
            if (IsSoundOn)
            {
                // Standard Unity decibel scale: 0 is normal, -80 is silent
                newAudioMixer.SetFloat("MasterVolume", 0f); 
            }
            else
            {
                // -80 dB is treated as silence; the mixer must expose a parameter named
                // "MasterVolume" for either call to take effect.
                newAudioMixer.SetFloat("MasterVolume", -80f);
            }
        }
    }

    /// <summary>
    /// Plays a pooled 3D spatial sound at the given position.
    /// </summary>
    public void PlaySound(AudioClip clip, Vector3 position, float volume = 1f, float minDist = 2f, float maxDist = 50f)
    {
        if (clip == null) return;

        AudioSource source = GetAvailableSource();
        // With all 30 sources busy the sound is dropped, not queued.
        if (source != null)
        {
            source.transform.position = position;
            source.spatialBlend = 1f; // Force 3D
            source.minDistance = minDist;
            source.maxDistance = maxDist;
            source.rolloffMode = AudioRolloffMode.Linear;

            // Volume is scaled down by up to 15% and pitch varied by ±10% so repeated clips sound
            // less identical.
            source.volume = volume * Random.Range(0.85f, 1.0f);
            source.clip = clip;
            source.pitch = Random.Range(0.9f, 1.1f);
            source.gameObject.SetActive(true);
            source.Play();

            // The source is freed once the clip has played at its pitch: a lower pitch plays longer.
            StartCoroutine(DisableSourceAfterTime(source, clip.length / source.pitch));
        }
    }

    private AudioSource GetAvailableSource()
    {
        for (int i = 0; i < sourcePool.Count; i++)
        {
            if (!sourcePool[i].gameObject.activeInHierarchy)
                return sourcePool[i];
        }
        return null; // All sources busy
    }

    private System.Collections.IEnumerator DisableSourceAfterTime(AudioSource source, float time)
    {
        yield return new WaitForSeconds(time);
        source.gameObject.SetActive(false);
    }
}
