/*
 * SoundManager keeps one cache of loaded clips, keyed by name, that effects and music share. It
 * also keeps a pool of effect AudioSources that grows only when every source is busy, plus one
 * looping music source of its own that is created in Awake. PlaySound picks an idle pooled source,
 * and PlayBGM swaps the clip on the music source. The many parameterless effect methods pass their
 * own method name as the clip name. ClearAudioPool and LoadTestSounds empty the cache, so clips
 * are loaded again from the current path on their next use.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QuabeRex;
using UnityEngine;

/// <summary>
/// Plays the game's sounds and background music by clip name from Resources ("Sounds/name"),
/// through AudioSources on its object: effects when sound is on in the user's settings, music
/// when music is on. Turning music off or on in the settings stops or resumes the music.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
    private const string SOUND_PATH = "Sounds/";
    private const string TEST_SOUND_PATH = "Sounds/Test/";
    /// <summary>
    /// Number of LevelBGM tracks (LevelBGM1 to LevelBGM3) that PlayLevelBGM cycles through.
    /// </summary>
    private const int LEVEL_BGM_COUNT = 3;

    /// <summary>
    /// Keys are bare clip names without the path prefix. A failed load is stored as null, so a
    /// missing clip is not looked up again until the cache is cleared.
    /// </summary>
    private readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Only effect sources live here; the music source is kept apart so an effect can never take it
    /// over.
    /// </summary>
    private readonly List<AudioSource> _pool = new List<AudioSource>();
    private readonly HashSet<string> _debugSounds = new HashSet<string>();
    /// <summary>
    /// Prefix joined to every name in Clip; LoadTestSounds changes it.
    /// </summary>
    private string _soundPath = SOUND_PATH;
    private AudioSource _music;

    void Awake()
    {
        _music = gameObject.AddComponent<AudioSource>();
        _music.loop = true;
        // Unbound in OnDestroy, so the settings model stops calling back into a destroyed object.
        ModelBinder.BindProp(ModelPropKey.UserMusic.ToString(), OnMusicSetting);
    }

    protected override void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserMusic.ToString(), OnMusicSetting);
        base.OnDestroy();
    }

    private void OnMusicSetting(object enabled)
    {
        // Anything that is not a true bool, null included, counts as off and stops the music.
        if (enabled is bool && (bool)enabled)
        {
            ResumeBGMusic();
        }
        else
        {
            StopBGMusic();
        }
    }

    /// <summary>The user's settings; a user not loaded yet has the defaults (both on).</summary>
    private static bool SoundOn
    {
        get { UserModel user = GameManager.Instance.User; return user == null || user.SoundEnabled; }
    }

    private static bool MusicOn
    {
        get { UserModel user = GameManager.Instance.User; return user == null || user.MusicEnabled; }
    }

    private AudioClip Clip(string name)
    {
        AudioClip clip;
        if (!_clips.TryGetValue(name, out clip))
        {
            // Stores the result even when it is null, which is what makes the miss sticky.
            _clips[name] = clip = Resources.Load<AudioClip>(_soundPath + name);
        }
        return clip;
    }

    /// <summary>Plays an effect clip once (or looping while loop is not 0) on a free source.</summary>
    public void PlaySound(string name, int loop = 0)
    {
        // An empty name returns before Clip, so it never reaches Resources or the cache.
        if (!SoundOn || string.IsNullOrEmpty(name))
        {
            return;
        }
        if (_debugSounds.Contains(name))
        {
            Debug.Log("[SoundManager] play " + name);
        }
        AudioClip clip = Clip(name);
        if (clip == null)
        {
            return;
        }
        // The null check skips sources destroyed elsewhere. A looping effect stays isPlaying, so
        // its source is never reused until ClearAudioPool stops it.
        AudioSource source = _pool.Find(s => s != null && !s.isPlaying);
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            _pool.Add(source);
        }
        source.clip = clip;
        source.loop = loop != 0;
        source.Play();
    }

    /// <summary>
    /// CallerMemberName supplies the calling method's name, so AddFiveStep() plays
    /// "Sounds/AddFiveStep".
    /// </summary>
    private void Play([CallerMemberName] string name = null)
    {
        PlaySound(name);
    }

    private void PlayBGM(string name)
    {
        // The old track is stopped and the new clip is set even when music is off, so
        // ResumeBGMusic can start the right track once music is turned on again.
        _music.Stop();
        _music.clip = Clip(name);
        if (MusicOn)
        {
            _music.Play();
        }
    }

    public void StopBGMusic()
    {
        _music.Stop();
    }

    public void ResumeBGMusic()
    {
        // Does nothing while music is off, when no track was ever chosen, or when the track is
        // already playing, so the track is not restarted from the beginning.
        if (MusicOn && _music.clip != null && !_music.isPlaying)
        {
            _music.Play();
        }
    }

    /// <summary>Levels take turns over the level tracks.</summary>
    public void PlayLevelBGM(int level)
    {
        // Example: level 1 gives (0 % 3) + 1 = LevelBGM1, level 3 gives LevelBGM3, level 4 wraps
        // back to LevelBGM1, and level 5 gives LevelBGM2. Level 0 and negative levels are clamped
        // to 1 and play LevelBGM1.
        PlayBGM("LevelBGM" + ((Mathf.Max(level, 1) - 1) % LEVEL_BGM_COUNT + 1));
    }

    /// <summary>The match sound rises with the match count (clips ElimElement1..12).</summary>
    public void ElimElement(int count, int loop)
    {
        // count is not clamped. A count with no matching clip loads null and plays nothing. A
        // non-zero loop repeats the sound on its source.
        PlaySound("ElimElement" + count, loop);
    }

    /// <summary>Stops and drops the effect sources and the loaded clips (on a scene change).</summary>
    public void ClearAudioPool()
    {
        foreach (AudioSource source in _pool)
        {
            if (source != null)
            {
                source.Stop();
                // This removes only the AudioSource component, not the manager's GameObject.
                Destroy(source);
            }
        }
        _pool.Clear();
        _clips.Clear();
        // Puts the current music clip back in the cache, so the track still playing is not loaded
        // again the next time it is chosen.
        if (_music.clip != null)
        {
            _clips[_music.clip.name] = _music.clip;
        }
    }

    /// <summary>Switches to the test clips ("Sounds/Test/name") for the sounds played from now on.</summary>
    public void LoadTestSounds()
    {
        _soundPath = TEST_SOUND_PATH;
        // Clearing the cache stops clips loaded from "Sounds/" from being reused under the same
        // names. Music that is already playing keeps its current clip.
        _clips.Clear();
    }

    /// <summary>The sounds named here are logged each time they play; none given clears the list.</summary>
    public void SetDebugSounds(params string[] names)
    {
        _debugSounds.Clear();
        foreach (string name in names)
        {
            // Names are trimmed, so "A, B" typed as separate entries still matches the clip names.
            _debugSounds.Add(name.Trim());
        }
    }

    public string GetDebugSounds()
    {
        // Follows HashSet enumeration, so the order may differ from the order the names were
        // given.
        return string.Join(",", new List<string>(_debugSounds).ToArray());
    }

    /// <summary>
    /// Like the other named tracks below, this replaces whatever music is playing.
    /// </summary>
    public void PlayAdd5MovesBGM()
    {
        PlayBGM("Add5MovesBGM");
    }

    public void PlayJammingTimeBGM()
    {
        PlayBGM("JammingTimeBGM");
    }

    public void PlayLevelFailBGM()
    {
        PlayBGM("LevelFailBGM");
    }

    public void PlayLevelWinBGM()
    {
        PlayBGM("LevelWinBGM");
    }

    public void PlayMapBGM()
    {
        PlayBGM("MapBGM");
    }

    /// <summary>
    /// Each of these plays the clip named exactly like the method, so renaming a method changes
    /// which clip it loads.
    /// </summary>
    public void AddFiveStep() { Play(); }

    public void AngryBirdFly() { Play(); }

    public void AngryBirdShowSelf() { Play(); }

    public void BreakButtonFlower() { Play(); }

    public void BreakCream() { Play(); }

    public void BreakHoneyJar() { Play(); }

    public void BreakPretzel() { Play(); }

    public void BubbleNozzleGrowUp() { Play(); }

    public void ButtonFlowerDisappear() { Play(); }

    public void CollectBubble() { Play(); }

    public void CollectToy() { Play(); }

    public void ColorBombExplode() { Play(); }

    public void ColorBombExplodeOther() { Play(); }

    public void ColorColorBombExplode() { Play(); }

    public void ConveyorMove() { Play(); }

    public void CreateBubble() { Play(); }

    public void CreateColorBomb() { Play(); }

    public void CreateHoneyJar() { Play(); }

    public void CreatePopcorn() { Play(); }

    public void CreateQuadBomb() { Play(); }

    public void CreateSquareBomb() { Play(); }

    public void CreateStripedBomb() { Play(); }

    public void CrossBombExplode() { Play(); }

    public void CrushHoney() { Play(); }

    public void CrushIceLayer() { Play(); }

    public void DyeRugTakeEffect() { Play(); }

    public void ElimCotton() { Play(); }

    public void ElimCupCake() { Play(); }

    public void ElimJelly() { Play(); }

    public void ElimPopcorn() { Play(); }

    public void ElimWaffle() { Play(); }

    public void GetRequireStar() { Play(); }

    public void GirlEatLollipop() { Play(); }

    public void GirlFly() { Play(); }

    public void GirlInTeleporter() { Play(); }

    public void GirlMove() { Play(); }

    public void GirlOutTeleporter() { Play(); }

    public void JamJarEruption() { Play(); }

    public void JamJarGrowUp() { Play(); }

    public void JammingTime() { Play(); }

    public void JammingtimeCreateBomb() { Play(); }

    public void MapLevelButtonOn() { Play(); }

    public void MapTeleporter() { Play(); }

    public void MonopolyBoxOpen() { Play(); }

    public void MonopolyCakeComplete() { Play(); }

    public void MonopolyDiceStop() { Play(); }

    public void MonopolyDiceUp() { Play(); }

    public void MonopolyFairyFly() { Play(); }

    public void MonopolyGetMaterial() { Play(); }

    public void MonopolyLapComplete() { Play(); }

    public void MonopolyStop() { Play(); }

    public void MonopolyWalk() { Play(); }

    public void MonopolyWelcome() { Play(); }

    public void MonopolyWordsAppear() { Play(); }

    public void MonsterEat() { Play(); }

    public void MonsterFly() { Play(); }

    public void MonsterRevive() { Play(); }

    public void MoveHit() { Play(); }

    public void MusicExit() { Play(); }

    public void OpenPigUI() { Play(); }

    public void PigAppear() { Play(); }

    public void PigGiveHeart() { Play(); }

    public void PopcornBucketEruption() { Play(); }

    public void PopcornBucketGrowUp() { Play(); }

    public void PopupWindowDown() { Play(); }

    public void PopupWindowUp() { Play(); }

    public void PropButtonSelect() { Play(); }

    public void QuadBombExplode() { Play(); }

    public void QuadSquareBombExplode() { Play(); }

    public void ReceiveDailyReward() { Play(); }

    public void ScatterGold() { Play(); }

    public void SetButtonOff() { Play(); }

    public void SetButtonOn() { Play(); }

    public void Shuffle() { Play(); }

    public void SplashHoney() { Play(); }

    public void SprawJam() { Play(); }

    public void SprawlCotton() { Play(); }

    public void SquareBombExplode() { Play(); }

    public void SquareSquareBombExplode() { Play(); }

    public void SquareStripedBombExplode() { Play(); }

    /// <summary>
    /// Three separate clips, one per star stamp.
    /// </summary>
    public void StarStamp1() { Play(); }

    public void StarStamp2() { Play(); }

    public void StarStamp3() { Play(); }

    public void StartPropCreateBomb() { Play(); }

    public void StripedBombExplode() { Play(); }

    public void SwapAction() { Play(); }

    public void SwapFail() { Play(); }

    public void ThroughOutTeleporter() { Play(); }

    public void ToggleButtonOn() { Play(); }

    public void UnlockLevel() { Play(); }

    public void UsePropColorBomb() { Play(); }

    public void UsePropSpoon() { Play(); }

    public void UsePropWeeks() { Play(); }

    public void WindowClose() { Play(); }

    /// <summary>
    /// Also a pooled effect, so it can overlap with WindowClose or other sounds.
    /// </summary>
    public void WindowOpen() { Play(); }
}
