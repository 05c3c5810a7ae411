/*
 * Asset holding an ordered list of song assets; the list is created empty, so a new asset has no
 * songs but is not null.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Music Playlist")]
public class MusicPlaylistSoundData : ScriptableObject {
    public List<MusicSongSoundData> playlist = new List<MusicSongSoundData>();
}
