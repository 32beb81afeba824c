using System.Collections.Generic;
using UnityEngine;

public enum SoundType
{
    FireWork,
}

/// <summary>
/// Plays the game's sounds; clips are listed in SoundType order.
/// </summary>
public class SoundManager : MonoBehaviour
{
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private List<AudioClip> clips = new List<AudioClip>();

    public void PlaySoundOneShotButton(SoundType type)
    {
        audioSource.PlayOneShot(clips[(int)type]);
    }
}
