/*
 * Keeps one audio player alive for the whole game. Clips assigned in the inspector are indexed by
 * clip name so that other scripts can request music or effects by string, and both volumes are
 * read from ConfigManager. Sound effects are throttled per frame: the list of clips already played
 * is emptied in every Update, so an effect requested several times in one frame sounds once. Music
 * restarts only when a different clip is requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    //インスタンス化
    public static AudioManager instance;

    //参照
    [SerializeField] private AudioSource audioSourceBGM;
    [SerializeField] private AudioSource audioSourceSE;
    [SerializeField] private List<AudioClip> setSoundEffects;
    [SerializeField] private List<AudioClip> setBackGroundMusics;

    //ゲーム内で使用する音声
    private Dictionary<string, AudioClip> soundEffects = new Dictionary<string, AudioClip>();
    private Dictionary<string, AudioClip> backGroundMusics = new Dictionary<string, AudioClip>();
    private List<AudioClip> soundEffectStacks = new List<AudioClip>();

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // The first instance survives scene loads, so the name dictionaries built below stay
            // available for the rest of the game.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

        //ゲーム内で使用する音声リストを作成する
        foreach (var soundEffect in setSoundEffects)
        {
            // Dictionary.Add throws on a repeated key, so two clips with the same name in a list
            // stop the lookup from being built.
            soundEffects.Add(soundEffect.name, soundEffect);
        }

        //ゲーム内で使用する音声リストを作成する
        foreach (var backGroundMusic in setBackGroundMusics)
        {
            backGroundMusics.Add(backGroundMusic.name, backGroundMusic);
        }
    }

    private void Start()
    {
        ConfigManager.ConfigSetup();
        // ConfigSetup runs before the volumes are read. UpdateConfig is public so that changed
        // settings can be applied again later.
        UpdateConfig();
    }

    public void UpdateConfig()
    {
        audioSourceBGM.volume = ConfigManager.GetBGMVolume();
        audioSourceSE.volume = ConfigManager.GetSEVolume();
    }

    private void Update()
    {
        soundEffectStacks = new List<AudioClip>();
    }

    public void PlaySE(string fileName)
    {
        // An unknown name throws KeyNotFoundException from the indexer before the null check in
        // the overload is reached.
        PlaySE(soundEffects[fileName]);
    }

    public void PlaySE(AudioClip audioClip)
    {
        if (audioClip == null)
        {
            Debug.LogWarning("再生するSEがセットされていない");
            return;
        }

        // For example, three cards that request the same clip in one frame produce one
        // PlayOneShot, while a different clip in that frame still plays.
        if (soundEffectStacks.Contains(audioClip))
        {
            return;
        }
        soundEffectStacks.Add(audioClip);
        audioSourceSE.PlayOneShot(audioClip);
    }

    public AudioClip GetBGM()
    {
        return audioSourceBGM.clip;
    }

    public void PlayBGM(string fileName)
    {
        PlayBGM(backGroundMusics[fileName]);
    }

    public void PlayBGM(AudioClip audioClip)
    {
        if (audioClip == null)
        {
            Debug.LogWarning("再生するBGMがセットされていない");
            return;
        }

        // Requesting the clip that is already assigned leaves playback untouched, so a scene can
        // call PlayBGM on load without restarting its track.
        if (audioSourceBGM.clip != audioClip)
        {
            audioSourceBGM.clip = audioClip;
            audioSourceBGM.Play();
        }
    }

    public void StopBGM()
    {
        audioSourceBGM.Stop();
        // Clearing the clip lets a later PlayBGM with the same clip start it again, because the
        // comparison in PlayBGM would otherwise skip it.
        audioSourceBGM.clip = null;
    }
}
