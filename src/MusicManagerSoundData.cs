/*
 * Inspector-assigned asset that maps each game area to a playlist asset. It has one playlist per
 * world and per world boss, plus main menu, credits, hell, altar and hub.
 */
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Music Manager")]
public class MusicManagerSoundData : ScriptableObject {
    /// <summary>
    /// Flag stored with the playlists; this asset only holds it and does not act on it.
    /// </summary>
    public bool muteMusic;

    public MusicPlaylistSoundData mainMenuPlaylist;
    public MusicPlaylistSoundData creditsPlaylist;
    public MusicPlaylistSoundData world1Playlist;
    public MusicPlaylistSoundData world2Playlist;
    public MusicPlaylistSoundData world3Playlist;
    public MusicPlaylistSoundData world1BossPlaylist;
    public MusicPlaylistSoundData world2BossPlaylist;
    public MusicPlaylistSoundData world3BossPlaylist;
    public MusicPlaylistSoundData hellPlaylist;
    public MusicPlaylistSoundData altarPlaylist;
    public MusicPlaylistSoundData hubPlaylist;
}
