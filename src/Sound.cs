/*
 * Pairs a name with an audio clip, serializable for Inspector editing.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class Sound
{
    public string name;  
    public AudioClip clip; 
}
