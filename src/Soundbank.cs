/*
 * Plays random clips from a list on the object's audio source, either once or in a loop that runs
 * until Stop.
 */
using UnityEngine;
using System.Collections;

public class Soundbank : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] _clips;
    public bool isLooping { get; private set; }

    private void Awake()
    {
        isLooping = false;
    }
    public void Play()
    {
        // Does nothing when no clips are set.
        if (_clips != null && _clips.Length > 0)
            audio.PlayOneShot(_clips[Random.Range(0, _clips.Length)]);
    }

    public void PlayLooped()
    {
        StartCoroutine(LoopedRoutine());
    }

    private IEnumerator LoopedRoutine()
    {
        isLooping = true;

        // Each frame, starts a new random clip once the previous one has finished; Stop ends the
        // loop at its next check.
        while (isLooping)
        {
            if (!audio.isPlaying)
                audio.PlayOneShot(_clips[Random.Range(0, _clips.Length)]);
            yield return null;
        }
    }
    public void Stop()
    {
        isLooping = false;
        audio.Stop();
    }
}
