/*
 * Asset wrapping a single FMOD event reference so one song can be listed inside playlist assets.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Music Song")]
public class MusicSongSoundData : ScriptableObject {
    public EventReference song = default;
}
