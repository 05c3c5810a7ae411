/*
 * Chooses and plays the background music track and sets a global intensity parameter to match the
 * current scene and room. Start and every single-mode scene load run PlayMusic, which checks in
 * order the title scene, a missing level manager, cutscenes, the hub, and finally the room type,
 * then picks a playlist. Each playlist change goes through StartNewPlaylist, which keeps the
 * playing track when it already belongs to the requested playlist, so moving between rooms of the
 * same kind does not restart the music. The only held sound is musicInstance, and currentMusic
 * records which event it plays; the two are always replaced together.
 */
using FMOD.Studio;
using FMODUnity;
using Renrovio.CoolUtils;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Asset holding every playlist this component chooses from; the playlist methods read its
    /// fields directly, so it must be assigned.
    /// </summary>
    public MusicManagerSoundData musicData;
    /// <summary>
    /// Looping track started by StartNewPlaylist; it is stopped before any replacement and on
    /// disable or destroy.
    /// </summary>
    public EventInstance musicInstance;
    /// <summary>
    /// Event played by musicInstance; its Guid is compared against a playlist to decide whether a
    /// switch is needed.
    /// </summary>
    public EventReference currentMusic;

    private static MusicManager _instance;
    /// <summary>
    /// Lazily resolved: the getter returns the cached component or searches the scene and caches
    /// the result. Unity's null comparison treats a destroyed component as null, so a destroyed
    /// cached instance triggers a new search.
    /// </summary>
    public static MusicManager instance
    {
        get
        {
            if (_instance != null) return _instance;
            _instance = FindObjectOfType<MusicManager>();
            return _instance;
        }
        set => _instance = value;
    }

    /// <summary>
    /// FMOD global parameter, written with 0 in altar and merchant rooms and with 2 in combat and
    /// boss rooms.
    /// </summary>
    [SerializeField] string musicIntensityParameter = "parameter:/GAME STATE/LEVEL_INTENSITY";

    private void Start()
    {
        // PlayMusic is called here for the first scene because the sceneLoaded handler is
        // subscribed only after this call.
        PlayMusic();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void Update()
    {
        // Polled every frame: the pause state and hero health are pushed to their setters whenever
        // the matching managers exist.
        if (Managers.L != null) SetGamePaused(Managers.L.paused);
        if (Managers.U != null && Managers.HERO != null) SetPlayerHealth(Managers.HERO.currentHealth, (int)Managers.HERO.maxHealth);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Additive loads keep the current track; only a single-mode load re-evaluates the music.
        if (mode == LoadSceneMode.Single) PlayMusic();
        if (Managers.U != null)
        {
            Managers.U.OnSquadSpawned.AddListener(OnSquadSpawn);
            Managers.U.OnEnemySpawned.AddListener(OnEnemySpawn);
            Managers.U.OnEnemyDeath.AddListener(OnEnemyDeath);
        }
        if (Managers.B != null)
        {
            Managers.PORTALS.OnUnlockPortals.AddListener(OnPortalActivated);
            Managers.B.OnActivatedLevelVariant.AddListener(OnLevelDifficultySet);
        }
    }

    private ProcDifRoom.Type GetCurrentRoomType()
    {
        if (Managers.L == null) return ProcDifRoom.Type.Fight;
        return Managers.L.GetCurrentRoomType();
    }

    public void PlayBossMusic()
    {

        // Hub falls back to the hub playlist and hell reuses its regular playlist; a biome not
        // listed leaves the music unchanged.
        switch (Managers.L.GetBiome())
        {
            case LevelManager.Biome.WORLD1:
                StartNewPlaylist(musicData.world1BossPlaylist);
                break;
            case LevelManager.Biome.WORLD2:
                StartNewPlaylist(musicData.world2BossPlaylist);
                break;
            case LevelManager.Biome.WORLD3:
                StartNewPlaylist(musicData.world3BossPlaylist);
                break;
            case LevelManager.Biome.HUB:
                PlayHubMusic();
                break;
            case LevelManager.Biome.HELL:
                StartNewPlaylist(musicData.hellPlaylist);
                break;
        }
    }

    private void PlayMenuMusic()
    {
        StartNewPlaylist(musicData.mainMenuPlaylist);
    }

    private void StartNewPlaylist(MusicPlaylistSoundData playlist)
    {
        // Early exit when the playing track is in this playlist, so going from one fight room to
        // another in the same world keeps the same song.
        if (playlist.playlist.Any(data => data.song.Guid == currentMusic.Guid)) return;

        SoundUtils.StopLoop(musicInstance);
        // The new track is the first entry of the shuffled playlist; currentMusic is set before
        // StartLoop so the next call's comparison sees it.
        currentMusic = playlist.playlist.Shuffle().FirstOrDefault().song;
        musicInstance = SoundUtils.StartLoop(currentMusic);
    }

    private void PlayHubMusic()
    {
        StartNewPlaylist(musicData.hubPlaylist);
    }

    private void PlayAltarMusic()
    {
        SoundUtils.UpdateGlobalParameters((musicIntensityParameter, 0f));
        StartNewPlaylist(musicData.altarPlaylist);
    }

    private void PlayCombatMusic()
    {
        var biome = Managers.L.GetBiome();

        SoundUtils.UpdateGlobalParameters((musicIntensityParameter, 2f));

        switch (biome)
        {
            case LevelManager.Biome.WORLD1:
                StartNewPlaylist(musicData.world1Playlist);
                break;
            case LevelManager.Biome.WORLD2:
                StartNewPlaylist(musicData.world2Playlist);
                break;
            case LevelManager.Biome.WORLD3:
                StartNewPlaylist(musicData.world3Playlist);
                break;
            case LevelManager.Biome.HUB:
                PlayHubMusic();
                break;
            case LevelManager.Biome.HELL:
                StartNewPlaylist(musicData.hellPlaylist);
                break;
        }
    }

    private void PlayMusic()
    {
        // The title scene is matched by name and takes priority over every other check.
        if (SceneManager.GetActiveScene().name == "MenuTitle")
        {
            PlayMenuMusic();
            return;
        }

        if (Managers.L == null) return;

        if (Managers.L.isCutscene)
        {
            // Cutscenes are silent: the loop stops and currentMusic is cleared, so it no longer
            // names the stopped song.
            SoundUtils.StopLoop(musicInstance);
            currentMusic = new EventReference();
            return;
        }

        if (Managers.B?.isHub ?? false)
        {
            PlayHubMusic();
            return;
        }

        // Fight, Miniboss and OptionalFight share the combat music, and the three reward room
        // types share the altar music.
        switch (GetCurrentRoomType())
        {
            case ProcDifRoom.Type.Fight:
                PlayCombatMusic();
                break;
            case ProcDifRoom.Type.Miniboss:
                PlayCombatMusic();
                break;
            case ProcDifRoom.Type.Merchant:
                // Merchant rooms only lower the intensity to 0 and keep whatever track is already
                // playing.
                SoundUtils.UpdateGlobalParameters((musicIntensityParameter, 0f));
                break;
            case ProcDifRoom.Type.Boss:
                // Boss rooms stop the track and leave the music slot empty with intensity at 2;
                // boss music starts only when PlayBossMusic is called.
                SoundUtils.StopLoop(musicInstance);
                currentMusic = new EventReference();
                SoundUtils.UpdateGlobalParameters((musicIntensityParameter, 2f));
                break;
            case ProcDifRoom.Type.PowerReward:
            case ProcDifRoom.Type.RewardUpgrade:
            case ProcDifRoom.Type.WeaponReward:
                PlayAltarMusic();
                break;
            case ProcDifRoom.Type.OptionalFight:
                PlayCombatMusic();
                break;
        }
    }

    public void KillMusic()
    {
        // Stops every event on the music bus, including any that musicInstance does not hold.
        SoundUtils.StopBusEvents(RuntimeManager.GetBus("bus:/MUSIC"), false);
    }

    void OnDisable()
    {
        SoundUtils.StopLoop(musicInstance);
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the static sceneLoaded event from calling into this destroyed
        // component.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SoundUtils.StopLoop(musicInstance);
    }

    ///////////////
    // Listeners //
    ///////////////

    public void OnLevelDifficultySet(int difficulty)
    {

    }

    public void SetGamePaused(bool isPaused)
    {

    }

    public void SetPlayerHealth(int currentHealth, int maxHealth)
    {

    }

    public void SetCurrentWorld(ProcDifRoom.World world)
    {

    }

    public void OnLoadingScreen(string sceneName)
    {
        if (Managers.B == null) return;

        int maxLevel = Managers.B.GetTargetDifficulty();

        // A finished run goes to the hub handler; otherwise the room just left is looked up.
        if (Managers.L.RunIsOver())
        {
            OnLoadingToHub();
        }
        else
        {
            // currentRoom is read as 1-based: 0 means no room has been entered yet, and
            // currentRoom 3 reads GetRooms()[2], guarded by Count >= currentRoom.
            if (Managers.S.currentRun.currentRoom <= 0) return;

            if (Managers.L.GetRooms().Count >= Managers.S.currentRun.currentRoom)
            {
                var lastRoomType = Managers.L.GetRooms()[Managers.S.currentRun.currentRoom - 1].type;
                var lastRoomWorld = Managers.L.GetRooms()[Managers.S.currentRun.currentRoom - 1].world;
            }
        }
    }

    public void OnLoadingToHub()
    {

    }

    public void OnSceneStart()
    {
        // Requires 0 < currentRoom < Count; with five rooms, currentRoom 2 passes rooms[1].world
        // to SetCurrentWorld, while currentRoom 5 does nothing.
        if (Managers.L.GetRooms().Count > Managers.S.currentRun.currentRoom && Managers.S.currentRun.currentRoom > 0)
        {
            SetCurrentWorld(Managers.L.GetRooms()[Managers.S.currentRun.currentRoom - 1].world);
        }
    }

    public void OnEnemySpawn()
    {
        CheckLastEnemy();
    }

    public void OnSquadSpawn()
    {
    }

    public void OnEnemyDeath()
    {
        CheckLastEnemy();
    }

    public void OnDangerousEnemy()
    {

    }

    public void OnLastEnemy()
    {

    }

    public void OnPortalActivated()
    {
    }

    /// <summary>
    /// Runs after every enemy spawn and death. OnLastEnemy fires when exactly one listed enemy is
    /// alive and no squad has a spawner that has never spawned. For example, four enemies with
    /// three dead qualify only once every spawner has spawned at least once.
    /// </summary>
    private void CheckLastEnemy()
    {

        var aliveEnemies = Managers.U.enemies.Count(u => !u.isDead);
        if (aliveEnemies == 1)
        {
            var allSquadsOver = Managers.U.squads.Any(us => us.spawners.Any(s => !s.hasSpawnedAtLeastOnce)) == false;

            if (allSquadsOver) OnLastEnemy();
        }
    }
}
