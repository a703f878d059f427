/*
 * Plays sound effects by name through one AudioSource. A SoundManager that wakes while Instance is
 * null or destroyed takes the role, and any other destroys its own object.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance { get; private set; }

    public Sound[] sounds; // The sound effects, by name
    public AudioSource sfxSource;

    void Awake()
    {
        // Implement singleton pattern
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void PlaySFX(string name)
    {
        // With duplicate names, the first match plays.
        Sound sound = System.Array.Find(sounds, s => s.name == name);
        if (sound == null)
        {
            Debug.LogError("Sound not found: " + name);
            return;
        }
        sfxSource.PlayOneShot(sound.clip);
    }
}
