using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sounds and screens: the clips and MIDI files by name, the music and effect sources, and the
/// registered panels that the back key reads.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager instance { get; set; }

    public static Dictionary<string, UIAnimation> listPopup = new Dictionary<string, UIAnimation>();
    public static Dictionary<string, UIAnimation> listNavigation = new Dictionary<string, UIAnimation>();
    public static Dictionary<string, UIAnimation> listMenu = new Dictionary<string, UIAnimation>();

    public static string screenMainName = string.Empty;
    public static string screenPopupName = string.Empty;

    public static GraphicQuality graphicQuality = GraphicQuality.High;

    public AudioSource musicAudioSource;
    public AudioSource effectAudioSource;

    public Dictionary<string, AudioClip> allMusics = new Dictionary<string, AudioClip>();
    public Dictionary<string, byte[]> allMidis = new Dictionary<string, byte[]>();

    // True while DoPlayMusic checks and starts a clip; the next request waits for it unless a
    // caller clears it first.
    public bool playMusicIsChecking;

    private int musicPlayId;

    void Awake()
    {
        instance = this;
    }

    public void LoadAllSounds(string folder)
    {
        foreach (var clip in Resources.LoadAll<AudioClip>(folder))
        {
            allMusics[clip.name] = clip;
        }
        UILogView.Log("[UIManager] Sounds: " + allMusics.Count);
    }

    public void PlaySound(string name)
    {
        effectAudioSource.PlayOneShot(allMusics[name]);
    }

    public static void MusicPlay(string source, float time = 0, bool loop = true, float fade = 0.25f)
    {
        instance.StartCoroutine(instance.DoPlayMusic(source, time, loop, fade, true, true, null));
    }

    /// <summary>
    /// Plays a clip of allMusics from time, fading the music out first and the clip in when asked.
    /// onLoaded(false) when there is no such clip. A newer request stops an older one.
    /// </summary>
    public IEnumerator DoPlayMusic(string source, float time, bool loop, float fade, bool fadeOut, bool fadeIn, Action<bool> onLoaded)
    {
        while (playMusicIsChecking)
        {
            yield return null;
        }
        playMusicIsChecking = true;
        int id = ++musicPlayId;

        AudioClip clip;
        if (source == null || !allMusics.TryGetValue(source, out clip))
        {
            playMusicIsChecking = false;
            UILogView.LogError("[UIManager] Music not found: " + source);
            if (onLoaded != null)
            {
                onLoaded(false);
            }
            yield break;
        }

        float volume = 1f;
        if (fadeOut && musicAudioSource.isPlaying)
        {
            for (float t = fade; t > 0 && id == musicPlayId; t -= Time.deltaTime)
            {
                musicAudioSource.volume = volume * t / fade;
                yield return null;
            }
        }
        if (id != musicPlayId)
        {
            yield break;
        }

        musicAudioSource.Stop();
        musicAudioSource.clip = clip;
        musicAudioSource.time = time;
        musicAudioSource.loop = loop;
        musicAudioSource.volume = fadeIn ? 0f : volume;
        musicAudioSource.Play();
        if (onLoaded != null)
        {
            onLoaded(true);
        }

        if (fadeIn)
        {
            for (float t = 0; t < fade && id == musicPlayId; t += Time.deltaTime)
            {
                musicAudioSource.volume = volume * t / fade;
                yield return null;
            }
            if (id != musicPlayId)
            {
                yield break;
            }
            musicAudioSource.volume = volume;
        }

        playMusicIsChecking = false;
    }

    /// <summary>
    /// Makes sure allMidis holds the track's MIDI bytes: from the download, else from Resources/Midis.
    /// </summary>
    public IEnumerator DoLoadMidi(string note, Action<bool> onLoaded)
    {
        if (!allMidis.ContainsKey(note))
        {
            var asset = Resources.Load<TextAsset>("Midis/" + note);
            if (asset != null)
            {
                allMidis[note] = asset.bytes;
            }
        }

        if (onLoaded != null)
        {
            onLoaded(allMidis.ContainsKey(note));
        }
        yield break;
    }

    /// <summary>
    /// Fades the music out over the seconds, then stops it and puts its volume back. It takes over
    /// from a DoPlayMusic still running.
    /// </summary>
    public IEnumerator DoMusicFadeOut(float seconds)
    {
        int id = ++musicPlayId;
        float volume = musicAudioSource.volume;
        for (float t = seconds; t > 0 && id == musicPlayId; t -= Time.deltaTime)
        {
            musicAudioSource.volume = volume * t / seconds;
            yield return null;
        }
        if (id == musicPlayId)
        {
            musicAudioSource.Stop();
            musicAudioSource.volume = volume;
            playMusicIsChecking = false;
        }
    }

    /// <summary>
    /// Hides every registered panel and waits until none is moving.
    /// </summary>
    public IEnumerator DoResetAllUIAnimation()
    {
        var all = listPopup.Values.Concat(listNavigation.Values).Concat(listMenu.Values).ToList();
        foreach (var anim in all)
        {
            anim.Hide();
        }

        while (all.Any(x => x.state == UIAnimation.State.IsAnimation))
        {
            yield return null;
        }
    }

    public static void ApplicationQuit()
    {
        UILogView.Log("[UIManager] ApplicationQuit");
        Application.Quit();
    }
}
