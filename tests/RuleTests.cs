/*
 * Exercises the game's rules in isolation: name filtering, leaderboard names and caching,
 * settings, the audio pool, bus driving and the clock. Most tests start a fresh engine through
 * Play.Start or JobTests.StartGame, drive it with text commands or direct calls, then advance
 * frames with Play.Until, Engine.Frame or Engine.Run before asserting. The profanity tests call
 * the static filter directly and reset its loaded flags before each load.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ProfanityFilterTests
{
    /// <summary>Loads a list as if none had been loaded yet (the filter loads once per run).</summary>
    static bool LoadFresh(string text)
    {
        // Without this reset, LoadRemoteAsync would treat the list as already loaded and the new
        // text would not be read.
        Play.UnloadBadWords();
        string file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "list.txt");
        // A null text leaves the file missing, which is how the failure test provokes a network
        // error.
        if (text != null) File.WriteAllText(file, text);
        // The file path goes where a URL is expected, and Peek.Await runs engine frames until the
        // task finishes.
        return Peek.Await(ProfanityFilter.LoadRemoteAsync(file));
    }

    [Fact]
    public void LeetAndPunctuationAreFolded()
    {
        ProfanityFilter.AddBannedWord("Grumble");
        // Folding drops the dot, dash, underscore and space and reads the 3 as an e, so the input
        // becomes grumble; matched returns the player's raw input, not the banned entry.
        Assert.True(ProfanityFilter.IsProfane("g.r-u_m b L3", out string matched));
        Assert.Equal("g.r-u_m b L3", matched);
        // This misses, so not every digit folds into the letter it looks like.
        Assert.False(ProfanityFilter.IsProfane("grumb1e", out _));
    }

    [Fact]
    public void SubstringsAndWordsInsideLongerTokens()
    {
        ProfanityFilter.AddBannedSubstring("zonk");
        // For a substring entry, matched is the entry itself, not the whole name.
        Assert.True(ProfanityFilter.IsProfane("Megazonker", out string matched));
        Assert.Equal("zonk", matched);

        ProfanityFilter.AddBannedWord("snarf");
        // A five-letter banned word still matches when it is buried inside a longer token.
        Assert.True(ProfanityFilter.IsProfane("xxsnarfxx", out matched));
        Assert.Equal("snarf", matched);

        ProfanityFilter.AddBannedWord("qz");
        // A two-letter word does not match inside a longer token, but it does match as its own
        // token after an underscore, and matched keeps the input's casing.
        Assert.False(ProfanityFilter.IsProfane("aqzb", out _));
        Assert.True(ProfanityFilter.IsProfane("ok_QZ", out matched));
        Assert.Equal("QZ", matched);
    }

    [Fact]
    public void JsonAndPlainTextListsLoad()
    {
        // JSON form: an "exact" array of whole words and a "substr" array of substrings.
        Assert.True(LoadFresh("{\"exact\":[\"wobble\"],\"substr\":[\"fizz\"]}"));
        Assert.True(ProfanityFilter.IsProfane("wobble", out _) && ProfanityFilter.IsProfane("afizzb", out _));

        // Plain-text form: lines split on both CRLF and LF and are trimmed, "#" lines are skipped
        // even after leading spaces, a "substr:" prefix marks a substring in any case, and other
        // lines are exact words.
        Assert.True(LoadFresh("  # flibber\r\nSUBSTR: glorp\n   blarg  \n"));
        Assert.True(ProfanityFilter.IsProfane("xglorpx", out _) && ProfanityFilter.IsProfane("Blarg", out _));
        Assert.False(ProfanityFilter.IsProfane("flibber", out _));
        // A successful load sets RemoteListLoaded, which the leaderboard tests wait on.
        Assert.True(ProfanityFilter.RemoteListLoaded);

        // Entries of symbols or non-Latin letters alone normalize to nothing and block no name.
        Assert.True(LoadFresh("substr: \u0436\u0436\n***"));
        // Neither an ordinary name nor one made only of symbols is blocked.
        Assert.False(ProfanityFilter.IsProfane("Captain Cod", out _) || ProfanityFilter.IsProfane("-_-", out _));
    }

    [Fact]
    public void FailedLoadsAreReported()
    {
        // A missing file reports a "Network error:" message.
        Assert.False(LoadFresh(null));
        Assert.StartsWith("Network error:", ProfanityFilter.LastRemoteError);
        Assert.False(ProfanityFilter.RemoteListLoaded);

        // Valid JSON of the wrong shape reports a "Parse error:" message instead.
        Assert.False(LoadFresh("[1, 2]"));
        Assert.StartsWith("Parse error:", ProfanityFilter.LastRemoteError);

        // A list holding only a comment still loads. The blank URL then fails and clears
        // RemoteListLoaded, even though the previous load had succeeded.
        Assert.True(LoadFresh("# fine"));
        Assert.False(Peek.Await(ProfanityFilter.LoadRemoteAsync(" ")));
        Assert.Equal("URL empty.", ProfanityFilter.LastRemoteError);
        Assert.False(ProfanityFilter.RemoteListLoaded);
    }
}

public class LeaderboardManagerTests
{
    static LeaderboardManager SignedIn()
    {
        Play.Start();
        // Waits for both sign-in and the word list, so later name calls reach the service and the
        // filter together.
        Assert.True(Play.Until(() => AuthenticationService.Instance.IsSignedIn && ProfanityFilter.RemoteListLoaded));
        return LeaderboardManager.instance;
    }

    [Fact]
    public void NamesAreCheckedAfterTheDiscriminatorIsStripped()
    {
        LeaderboardManager board = SignedIn();
        // "Al#99" becomes "Al" once stripped, and two characters fail the 3-20 rule, so length is
        // checked after stripping.
        Assert.Equal("Name must be 3-20 characters.", Peek.Await(board.SetPlayerNameAsync("Al#99")).Message);
        Assert.Equal("Invalid characters. Allowed: letters, numbers, space, _, -, .", Peek.Await(board.SetPlayerNameAsync("Cod!")).Message);
        // The spaces around the name and the "#12" tag are removed before the name is stored.
        var named = Peek.Await(board.SetPlayerNameAsync(" Cod#12 "));
        Assert.True(named.Success);
        Assert.Equal("Cod", board.GetPlayerName());
    }

    [Fact]
    public void DiscriminatorIsOnlyATrailingHashAndDigits()
    {
        // Only the final hash with its digits is removed; an earlier hash stays in the name.
        Assert.Equal("No#Tag", LeaderboardManager.WithoutDiscriminator("No#Tag#7"));
        // A hash with no digits after it is not a tag, so the name is kept whole.
        Assert.Equal("Plain#", LeaderboardManager.WithoutDiscriminator("Plain#"));
        Assert.Null(LeaderboardManager.WithoutDiscriminator(null));
    }

    [Fact]
    public void CallsDuringSignInWaitForIt()
    {
        // Nothing waits for sign-in here. Both calls still succeed, so calls made during sign-in
        // wait for it.
        Play.Start();
        LeaderboardManager board = LeaderboardManager.instance;
        Assert.True(Peek.Await(board.SetPlayerNameAsync("Cod")).Success);
        Assert.NotNull(Peek.Await(board.GetScores()));
    }

    [Fact]
    public void AddingAScoreDropsTheCachedList()
    {
        LeaderboardManager board = SignedIn();
        Play.Until(() => board.AddScore(5).IsCompleted);
        Assert.NotNull(Peek.Await(board.GetScores()));
        // The fetch above fills the cache.
        Assert.NotNull(board.GetCachedScores());
        Play.Until(() => board.AddScore(9).IsCompleted);
        // A new score clears the cache, so the next fetch returns the fresh top score of 9.
        Assert.Null(board.GetCachedScores());
        Assert.Equal(9, Peek.Await(board.GetScores()).Results[0].Score);
    }
}

public class SettingsManagerTests
{
    [Fact]
    public void VolumesAreClampedToZeroToOne()
    {
        Play.Start();
        // 1.4 clamps down to 1 and -0.2 clamps up to 0.
        SettingsManager.Instance.SetMasterVolume(1.4f);
        SettingsManager.Instance.SetSFXVolume(-0.2f);
        Assert.Equal(1f, SettingsManager.Instance.GetMasterVolume());
        Assert.Equal(0f, SettingsManager.Instance.GetSFXVolume());
    }

    [Fact]
    public void FirstRunDefaultsDifferFromAReset()
    {
        Play.Start();
        SettingsManager settings = SettingsManager.Instance;
        // First-run defaults: music and SFX at 0.8 and fullscreen on. A reset instead gives 1 and
        // 1, fullscreen off and tank controls off.
        Assert.Equal(0.8f, settings.GetMusicVolume());
        Assert.Equal(0.8f, settings.GetSFXVolume());
        Assert.True(settings.GetFullScreen());
        settings.SetTankPreference(SettingsManager.InputCategory.Gamepad, true);

        settings.ResetSettings();
        Assert.Equal(1f, settings.GetMusicVolume());
        Assert.Equal(1f, settings.GetSFXVolume());
        Assert.False(settings.GetFullScreen());
        Assert.False(settings.GetTankPreference(SettingsManager.InputCategory.Gamepad));
        // The stored value reads 0 even though the fallback is 1, so the reset writes fullscreen
        // off to PlayerPrefs.
        Assert.Equal(0, PlayerPrefs.GetInt("Fullscreen", 1));
    }

    [Fact]
    public void AnotherDevicesPreferenceIsStoredUntilThatDeviceIsUsed()
    {
        Commands game = Play.Start();
        SettingsManager settings = SettingsManager.Instance;
        settings.SetTankPreferenceForCurrentDevice(false);
        Assert.False(settings.GetUseTankControls());

        // The Gamepad preference is saved under its own key but does not change the active
        // controls, because the gamepad is not the current device.
        settings.SetTankPreference(SettingsManager.InputCategory.Gamepad, true);
        Assert.False(settings.GetUseTankControls());
        Assert.Equal(1, PlayerPrefs.GetInt("TankPref_Gamepad", 0));

        // Once the gamepad becomes the active device, its saved preference takes effect.
        game.Do("use gamepad", "click Settings");
        Assert.True(settings.GetUseTankControls());
    }

    [Fact]
    public void EachDeviceKindHasItsCategory()
    {
        Commands game = Play.Start();
        var seen = new List<SettingsManager.InputCategory>();
        SettingsManager.Instance.ControlInputCategoryChanged += seen.Add;
        // Exactly three events arrive, one for each switch: touch, gamepad, then keyboard and
        // mouse through a pointer press.
        game.Do("use touch", "click Settings", "use gamepad", "click Back", "use keyboard", "press 10 10", "release");
        Assert.Equal(new[] { SettingsManager.InputCategory.Touch, SettingsManager.InputCategory.Gamepad, SettingsManager.InputCategory.KeyboardMouse }, seen);
    }
}

public class AudioManagerTests
{
    static AudioEntry Entry(string name) => AudioManager.Instance.MusicClipPairs.First(p => p.Name == name).AudioEntry;

    static AudioSource Source(string clip) => Engine.All<AudioSource>().First(s => s.playingClips.Contains(clip));

    [Fact]
    public void OneShotPoolGrowsWhenEverySourceIsBusy()
    {
        Play.Start();
        int sources = Engine.All<AudioSource>().Count();
        // Eight plays fit in the sources already present; the ninth adds one.
        for (int i = 0; i < 8; i++) AudioManager.Instance.Play("Stamp");
        Assert.Equal(sources, Engine.All<AudioSource>().Count());
        AudioManager.Instance.Play("Stamp");
        Assert.Equal(sources + 1, Engine.All<AudioSource>().Count());
        // After 1.1 seconds the earlier stamps are no longer busy, so nine more plays reuse the
        // grown pool.
        Engine.Run(1.1f);
        for (int i = 0; i < 9; i++) AudioManager.Instance.Play("Stamp");
        Assert.Equal(sources + 1, Engine.All<AudioSource>().Count());
    }

    [Fact]
    public void RandomVolumeReplacesTheEntryVolume()
    {
        Play.Start();
        AudioEntry stamp = Entry("Stamp");
        stamp.Volume = 0.2f;
        stamp.UseRandomVolume = true;
        stamp.RandomVolumeMin = stamp.RandomVolumeMax = 0.5f;
        AudioManager.Instance.Play("Stamp");
        // With the SFX default of 0.8, the random 0.5 gives 0.5 × 0.8 = 0.4; the entry's own 0.2
        // would have given 0.16.
        Assert.Equal(0.4f, Source("Stamp").volume, 4);
    }

    [Fact]
    public void ALoopingSfxIsReplacedByTheNext()
    {
        Play.Start();
        Entry("BubbleTransition").IsLoop = true;
        AudioManager.Instance.Play("BubblePop");
        // Starting the looping clip stops the BubblePop that was playing.
        AudioManager.Instance.Play("BubbleTransition");
        Assert.False(Play.Playing("BubblePop"));
        Assert.True(Source("BubbleTransition").loop);
        AudioManager.Instance.StopSFX();
        Assert.False(Play.Playing("BubbleTransition"));
    }

    [Fact]
    public void UpdateVolumesKeepsTheEntryVolumeOfThePlayingTrack()
    {
        Play.Start();
        Entry("MainMenuMusic").Volume = 0.5f;
        AudioManager.Instance.Play("MainMenuMusic");
        AudioSource music = Source("MainMenuMusic");
        // 0.5 entry × 0.8 music = 0.4, and halving master gives 0.2.
        Assert.Equal(0.4f, music.volume, 4);
        SettingsManager.Instance.SetMasterVolume(0.5f);
        Assert.Equal(0.2f, music.volume, 4);
        AudioManager.Instance.StopMusic();
        SettingsManager.Instance.SetMusicVolume(1f);
        // After StopMusic the entry factor is gone: 0.5 master × 1 music = 0.5.
        Assert.Equal(0.5f, music.volume, 4);
    }
}

public class BusTests
{
    static Bus Bus => Play.Find<Bus>("Bus");

    [Fact]
    public void ReversingTurnsTheOtherWay()
    {
        Commands game = JobTests.StartGame();
        game.Do("drive 0 -1", "wait 0.3");
        Assert.True(Bus.transform.position.y < -3.1f);
        // Steering right while reversing turns the bus's up vector toward negative x.
        game.Do("drive 1 -1", "wait 0.2");
        Assert.True(Bus.transform.up.x < -0.3f);
    }

    [Fact]
    public void SmallSidewaysInputIsInsideTheDeadZone()
    {
        Commands game = JobTests.StartGame();
        // A sideways input of 0.4 is inside the dead zone, but 0.5 is outside it and turns the
        // bus.
        game.Do("drive 0.4 1", "wait 0.3");
        Assert.Equal(0f, Bus.transform.up.x, 4);
        game.Do("drive 0.5 1", "wait 0.1");
        Assert.True(Bus.transform.up.x > 0.1f);
    }

    [Fact]
    public void HandbrakeStopsTheBusWhileForwardIsHeld()
    {
        Commands game = JobTests.StartGame();
        game.Do("drive 0 1", "wait 0.4", "brake on", "wait 0.3");
        // The brake brings the speed to exactly zero even while forward is held.
        Assert.Equal(0f, Bus.GetComponent<Rigidbody2D>().linearVelocity.magnitude);
        game.Do("brake off", "wait 0.2");
        Assert.True(Bus.GetComponent<Rigidbody2D>().linearVelocity.magnitude > 1f);
    }

    [Fact]
    public void RoadBonusIsUndoneOnLeavingTheRoad()
    {
        Commands game = JobTests.StartGame();
        var body = Bus.GetComponent<Rigidbody2D>();
        game.Do("drive 0 1", "wait 1.5");
        // The bus reaches 15 on the road; after steering off to x < -2 it settles at 10, so the
        // extra 5 applies only on the road.
        Assert.Equal(15f, body.linearVelocity.magnitude, 3);
        game.Do("drive -1 1", "wait 0.4", "drive 0 1", "wait 1");
        Assert.True(Bus.transform.position.x < -2f);
        Assert.Equal(10f, body.linearVelocity.magnitude, 3);
    }

    [Fact]
    public void ControlModeFollowsSettingsOrElseTheControlScheme()
    {
        Commands game = JobTests.StartGame();
        game.Do("use gamepad", "drive 1 0", "wait 0.5");
        Assert.Equal(SettingsManager.InputCategory.Gamepad, SettingsManager.Instance.ActiveInputCategory);
        Assert.True(Bus.transform.position.x > 1f);

        game = Play.Start();
        // Without a SettingsManager the bus does not move sideways until the PlayerInput switches
        // to the Gamepad control scheme.
        Object.Destroy(SettingsManager.Instance.gameObject);
        game.Do("click Start", "wait 2", "drive 1 0", "wait 0.5");
        Assert.Equal(0f, Bus.transform.position.x);
        Play.Find<PlayerInput>("Bus").SwitchCurrentControlScheme("Gamepad");
        game.Do("wait 0.5");
        Assert.True(Bus.transform.position.x > 1f);
    }

    [Fact]
    public void RemovePassengerKeepsTheOthersInOrder()
    {
        JobTests.StartGame();
        Fish[] fish = Enumerable.Range(0, 3).Select(i => new GameObject("Passenger").AddComponent<Fish>()).ToArray();
        foreach (Fish f in fish) Bus.passengerQueue.Enqueue(f);
        Bus.RemovePassenger(fish[1]);
        Assert.Equal(new[] { fish[0], fish[2] }, Bus.passengerQueue);
        // A null passenger leaves the queue as it is.
        Bus.RemovePassenger(null);
        Assert.Equal(2, Bus.passengerQueue.Count);
        Object.Destroy(fish[0].gameObject);
        Engine.Frame();
        // After a frame, the destroyed first fish is dropped along with the removed one, so the
        // queue ends empty.
        Bus.RemovePassenger(fish[2]);
        Assert.Empty(Bus.passengerQueue);
    }
}

public class ClockTests
{
    [Fact]
    public void NoonShowsAsTwelvePM()
    {
        JobTests.StartGame();
        // Setting the timer directly and running one frame updates the Timer text.
        GameManager.instance.gameTimer = 56.25f;
        Engine.Frame();
        Assert.Equal("Day 1 - 12:00 PM", Play.Text("Timer"));
    }
}
