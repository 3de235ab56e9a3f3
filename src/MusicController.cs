using UnityEngine;
using System.Collections;

/// <summary>
/// Plays background music on a single AudioSource that outlives scene loads.
/// </summary>
public class MusicController : SingletonBehaviour<MusicController>
{
    private float _defaultVolume;
    private bool _muted;

    public override void Awake()
    {
        base.Awake();

        if (this == instance)
        {
            DontDestroyOnLoad(this);
            // The volume set on the AudioSource in the scene becomes the volume that unmuting
            // returns to.
            _defaultVolume = audio.volume;
            _muted = false;
        }
    }

    public void PlayMusic(AudioClip clip, bool fadeIn = false, bool looped = true)
    {
        // A fade still running from the last scene would otherwise end by stopping this music.
        StopAllCoroutines();
        audio.clip = clip;
        audio.loop = looped;
        audio.Play();
        // When muted, playback still starts, but silently.
        var targetVolume = _muted? 0 : _defaultVolume;
        if (fadeIn && !_muted)
        {
            StartCoroutine(FadeRoutine(targetVolume, 1.0f));
        } else
        {
            audio.volume = targetVolume;
        }
    }

    /// <summary>
    /// Lerp the music to a target over a duration
    /// </summary>
    IEnumerator FadeRoutine(float target, float duration)
    {
        var t = 0f;
        var startVolume = audio.volume;
        // Uses real time, so fades keep running while the game is frozen with timeScale at 0.
        var lastTime = Time.realtimeSinceStartup;
        while (t < duration)
        {
            // For example, 0.25 s into a 1 s fade from 0.8 to 0 gives a volume of 0.6.
            audio.volume = Mathf.Lerp(startVolume, target, Mathf.Clamp01(t / duration));
            t += Time.realtimeSinceStartup - lastTime;
            lastTime = Time.realtimeSinceStartup;
            yield return null;
        }
        // Sets the exact target, since the last step of the loop can stop short of it.
        audio.volume = target;

        // Stop the music if it was an out
        if (target == 0.0f)
        {
            audio.Stop();
        }
    }

    public void FadeOut()
    {
        // Nothing happens when no music is playing, so no fade is started.
        if (audio.isPlaying)
        {
            StartCoroutine(FadeRoutine(0f, 1f));
        }
    }

    void Update()
    {
        // Toggle between muted or not.
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.P))
        {
            _muted = !_muted;
            // A fade that is still running keeps setting the volume and will override this toggle.
            audio.volume = _muted? 0 : _defaultVolume;
        }
    }
}
