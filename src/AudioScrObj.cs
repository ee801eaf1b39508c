/*
 * Asset data bundling an id, name and description with a music track and its win and lose sounds.
 */
using UnityEngine;

public class AudioScrObj : ScriptableObject
{
    public byte id;
    public string name;
    public string description;
    public AudioClip music;
    public AudioClip winSfx;
    public AudioClip loseSfx;
}
