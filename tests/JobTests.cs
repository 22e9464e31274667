/*
 * Runs the whole game through scripted input and checks what each screen, system and service does.
 * Each test begins a fresh run with Play.Start, on a phone layout or with its own data folder
 * where needed. It then sends commands such as clicks, waits, drive directions, pointer presses,
 * slider moves and toggles through Commands.Do, and reads back scene names, shown panels, texts,
 * playing clips and component state. StartGame adds the click on Start and a two-second wait, so
 * tests that use it begin inside the Game scene. Tests that save settings or scores pass a fresh
 * temporary folder, and a second Play.Start with that same folder must read back what the first
 * run wrote.
 */
using System.IO;
using System.Linq;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each of the game's jobs, played as the start plays them.</summary>
public class JobTests
{
    /// <summary>
    /// Two seconds after Start covers the bubble transition and the scene load; asserting the scene
    /// here makes a broken menu or load fail at this point rather than in a later check.
    /// </summary>
    public static Commands StartGame(bool mobile = false, string dataPath = null)
    {
        Commands game = Play.Start(mobile, dataPath);
        game.Do("click Start", "wait 2");
        Assert.Equal("Game", Engine.ActiveScene.name);
        return game;
    }

    /// <summary>
    /// Looked up on every read, so it always gives the Bus of the current run, even after a restart
    /// or a scene change.
    /// </summary>
    static Transform Bus => Play.Find<Bus>("Bus").transform;

    [Fact]
    public void MainMenuShowsOnePanelAtATime()
    {
        Commands game = Play.Start();
        Assert.True(Play.Shown("MainMenuPanel"));
        Assert.False(Play.Shown("SettingsPanel") || Play.Shown("LeaderboardPanel"));
        // Each panel must move the navigation start to its own first control when it opens: Start
        // here, Video in settings, Back on the leaderboard.
        Assert.Equal("Start", Peek.Selected());
        Assert.True(Play.Playing("MainMenuMusic"));

        game.Do("click Settings");
        Assert.True(Play.Shown("SettingsPanel"));
        Assert.False(Play.Shown("MainMenuPanel"));
        Assert.Equal("Video", Peek.Selected());

        game.Do("click Back", "click Leaderboard");
        Assert.True(Play.Shown("LeaderboardPanel"));
        Assert.False(Play.Shown("MainMenuPanel") || Play.Shown("SettingsPanel"));
        Assert.Equal("Back", Peek.Selected());

        // Quit leads to the Credits scene after the wait; it does not close the program.
        game.Do("click Back", "click Quit", "wait 3");
        Assert.Equal("Credits", Engine.ActiveScene.name);
    }

    [Fact]
    public void BubbleTransitionCoversTheLoadThenClears()
    {
        Commands game = Play.Start();
        // 0.3 seconds in, the old scene is still loaded, but more than 30 bubbles must already
        // cover it and the transition sound must be playing.
        game.Do("click Start", "wait 0.3");
        Assert.Equal("MainMenu", Engine.ActiveScene.name);
        Assert.True(Peek.Bubbles("TransitionBubbles") > 30);
        Assert.True(Play.Playing("BubbleTransition"));

        // A second transition is started directly while the first is still running; Until then
        // waits for the Game scene.
        BubbleTransitionManager.Instance.StartTransition(2);
        Assert.True(Play.Until(() => Engine.ActiveScene.name == "Game"));
        ParticleSystem bubbles = Play.Find<ParticleSystem>("TransitionBubbles");
        // At least 90 bubbles must still be on screen when the new scene appears, so the load
        // happens under cover.
        Assert.True(bubbles.particleCount >= 90);

        // 1.1 seconds after the load the bubbles must be hidden and cleared, time must run at
        // normal speed and the sound must have stopped.
        game.Do("wait 1.1");
        Assert.False(Play.Shown("TransitionBubbles"));
        Assert.Equal(0, bubbles.particleCount);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Play.Playing("BubbleTransition"));
        // Two more seconds must not bring a further scene change.
        game.Do("wait 2");
        Assert.Equal("Game", Engine.ActiveScene.name);
    }

    [Fact]
    public void BusAcceleratesTurnsAndStaysInView()
    {
        Commands game = StartGame();
        // Driving straight for half a second must lift the bus above its start height of -3 (shown
        // in the pause test) while it still faces straight up, so up.x is 0 to three decimals.
        game.Do("drive 0 1", "wait 0.5");
        Assert.True(Bus.position.y > -1.8f);
        Assert.Equal(0f, Bus.up.x, 3);

        // Steering right for 0.2 s must turn the bus more than 30 degrees, since up.x is the sine
        // of the turn and sin 30° is 0.5.
        game.Do("drive 1 1", "wait 0.2");
        Assert.True(Bus.up.x > 0.5f);

        // Three more seconds straight ahead would take the bus off screen unless it is kept in
        // view; half-width is orthographicSize × aspect and half-height is orthographicSize, and
        // the ranges are centred on 0, so they take the camera to be at the origin.
        game.Do("drive 0 1", "wait 3");
        Camera cam = Camera.main;
        Assert.InRange(Bus.position.x, -cam.orthographicSize * cam.aspect, cam.orthographicSize * cam.aspect);
        Assert.InRange(Bus.position.y, -cam.orthographicSize, cam.orthographicSize);
    }

    [Fact]
    public void FishIsPickedUpAndDeliveredForPoints()
    {
        Commands game = StartGame();
        BusStop stopA = Play.Find<BusStop>("Stop A");
        Assert.True(stopA.isFish);
        Assert.Equal("Score: 0", Play.Text("Score"));

        // Driving straight for 1.2 s reaches Stop A: its fish joins the passenger queue, the stop
        // is emptied, and the fish is unparented yet trails 0.5 to 2 units below the bus.
        game.Do("drive 0 1", "wait 1.2");
        Fish fish = Assert.Single(Play.Find<Bus>("Bus").passengerQueue);
        Assert.False(stopA.isFish);
        Assert.Null(fish.transform.parent);
        Assert.InRange(Bus.position.y - fish.transform.position.y, 0.5f, 2f);

        // Turning right for 0.6 s reaches the drop-off: delivery adds 10 points, the delivered
        // fish must compare equal to null as a destroyed object does, and exactly one Fish must
        // exist afterwards.
        game.Do("drive 1 1", "wait 0.6");
        Assert.Equal("Score: 10", Play.Text("Score"));
        Assert.True(fish == null);
        Assert.Single(Engine.All<Fish>());
    }

    [Fact]
    public void DayClockRunsFromNineToFiveThenTheNextDay()
    {
        Commands game = StartGame();
        Assert.Equal("Day 1 - 09:00 AM", Play.Text("Timer"));
        // 12:50 PM after 43 s means about 230 of the 480 minutes between 9 AM and 5 PM have
        // passed.
        game.Do("wait 43");
        Assert.Equal("Day 1 - 12:50 PM", Play.Text("Timer"));
        // At 87.5 s the clock still reads day 1 and one second later it has rolled to day 2 at
        // 09:00 AM, so a day lasts between 87.5 and 88.5 seconds.
        game.Do("wait 44.5");
        Assert.Equal("Day 1 - 04:50 PM", Play.Text("Timer"));
        game.Do("wait 1");
        Assert.Equal("Day 2 - 09:00 AM", Play.Text("Timer"));
    }

    [Fact]
    public void PauseStopsTheGameAndLeavingSubmitsTheScore()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        Commands game = StartGame(dataPath: data);
        // While paused, timeScale is 0, so the drive command must leave the bus at its start
        // height of -3, and the music must be paused.
        game.Do("pause", "drive 0 1", "wait 0.5");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Play.Shown("PausePanel"));
        Assert.False(Play.Playing("MainMenuMusic"));
        Assert.Equal(-3f, Bus.position.y);

        // Settings and Leaderboard open over the pause and hide the pause panel while they are
        // shown.
        game.Do("click Settings");
        Assert.True(Play.Shown("SettingsPanel") && !Play.Shown("PausePanel"));
        game.Do("click Back", "click Leaderboard");
        Assert.True(Play.Shown("LeaderboardPanel") && !Play.Shown("PausePanel"));

        // Pausing again from the leaderboard resumes: every panel closes, time runs, the music
        // returns and the bus moves under the held drive.
        game.Do("pause", "wait 0.5");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Play.Shown("PausePanel") || Play.Shown("LeaderboardPanel"));
        Assert.True(Play.Playing("MainMenuMusic"));
        Assert.True(Bus.position.y > -3f);

        // The score is set directly; leaving through Main Menu must submit it, and the Leaderboard
        // screen then lists it as the player's own row.
        GameController.instance.TotalScoreForRun = 30;
        game.Do("pause", "click Main Menu", "wait 2");
        Assert.Equal("MainMenu", Engine.ActiveScene.name);
        Assert.Equal(1f, Time.timeScale);
        game.Do("click Leaderboard", "wait 0.1");
        Assert.EndsWith("(You) | Score: 30", Play.Text("Entry(Clone)"));

        // A second run ends at 50 and leaves by Quit, which must submit too; 50 beats the earlier
        // 30, so it heads the board.
        game.Do("click Back", "click Start", "wait 2");
        GameController.instance.TotalScoreForRun = 50;
        game.Do("pause", "click Quit", "wait 2");
        Assert.Equal("Credits", Engine.ActiveScene.name);
        Assert.Equal(50, Peek.Await(LeaderboardManager.instance.GetScores()).Results[0].Score);
    }

    [Fact]
    public void SoundsPlayAtTheirVolumesAndTheCreditsStamp()
    {
        Commands game = Play.Start();
        AudioSource music = Engine.All<AudioSource>().First(s => s.playingClips.Contains("MainMenuMusic"));
        // Master 0.5 brings the music to 0.4, which fits a music volume of 0.8 (the Music slider
        // starts at 80 in the settings test) multiplied by the master volume.
        SettingsManager.Instance.SetMasterVolume(0.5f);
        Assert.Equal(0.4f, music.volume, 4);

        // A pop gets a random pitch within ±0.05 of 1, never exactly 1, and the same master-scaled
        // volume of 0.4.
        AudioManager.Instance.Play("BubblePop");
        AudioSource pop = Engine.All<AudioSource>().First(s => s.playingClips.Contains("BubblePop"));
        Assert.InRange(pop.pitch, 0.95f, 1.05f);
        Assert.NotEqual(1f, pop.pitch);
        Assert.Equal(0.4f, pop.volume, 4);

        AudioManager.Instance.PauseMusic();
        Assert.False(music.isPlaying);
        AudioManager.Instance.ResumeMusic();
        Assert.True(music.isPlaying);
        // After StopMusic, ResumeMusic must not start the track again; only paused music resumes.
        AudioManager.Instance.StopMusic();
        AudioManager.Instance.ResumeMusic();
        Assert.False(music.isPlaying);

        // Quit must lead to the Credits scene, where the Stamp sound plays.
        game.Do("click Quit");
        Assert.True(Play.Until(() => Play.Playing("Stamp")));
        Assert.Equal("Credits", Engine.ActiveScene.name);
    }

    [Fact]
    public void BubblesFollowThePointerOffTheControls()
    {
        Commands game = Play.Start();
        // Holding the pointer at (300, 900), away from any control, must spawn 9 to 12 bubbles in
        // half a second, with pop sounds.
        game.Do("press 300 900", "wait 0.5");
        Assert.InRange(Peek.Bubbles("ClickBubbles"), 9, 12);
        Assert.True(Play.Playing("BubblePop"));

        // After release no more bubbles are added and the pops stop; the count is kept for the
        // next check.
        game.Do("release", "wait 0.2");
        int count = Peek.Bubbles("ClickBubbles");
        Assert.False(Play.Playing("BubblePop"));

        // ParticleSystem keeps each particle for StartLifetime, five seconds, so an unchanged
        // count over this half second means a press on a control added no bubbles.
        game.Do("press 960 670", "wait 0.5");
        Assert.Equal(count, Peek.Bubbles("ClickBubbles"));
        Assert.False(Play.Playing("BubblePop"));
    }

    [Fact]
    public void SettingsAreAppliedSavedAndLoadedNextRun()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        // Each Play.Start begins a new run; the second one with the same folder must load what the
        // first one saved.
        Play.Start(dataPath: data);
        SettingsManager settings = SettingsManager.Instance;
        settings.SetMusicVolume(0.25f);
        settings.SetEnableVSync(false);
        settings.SetFullScreen(false);
        settings.SetShowFPSCounter(true);
        settings.SetUsePostProcessing(false);
        // Music 0.25 with the master volume still at its default of 1 gives the source exactly
        // 0.25.
        Assert.Equal(0.25f, Engine.All<AudioSource>().First(s => s.clip?.name == "MainMenuMusic").volume, 4);
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.False(Screen.fullScreen);
        Assert.True(Play.Shown("FPS Counter"));

        Play.Start(dataPath: data);
        settings = SettingsManager.Instance;
        Assert.Equal(0.25f, settings.GetMusicVolume());
        Assert.False(settings.GetEnableVSync() || settings.GetFullScreen() || settings.GetUsePostProcessing());
        Assert.True(settings.GetShowFPSCounter());
    }

    [Fact]
    public void SettingsScreenSetsVolumesRendererAndControls()
    {
        Commands game = Play.Start();
        game.Do("click Settings", "click Audio");
        Assert.True(Play.Shown("AudioPanel") && !Play.Shown("VideoPanel"));
        // Sliders work in percent: a music volume of 0.8 shows as 80, and "slide Master 50" sets
        // 0.5, which is saved to PlayerPrefs at once.
        Assert.Equal(80f, Play.Find<Slider>("Music").value, 3);
        game.Do("slide Master 50");
        Assert.Equal(0.5f, SettingsManager.Instance.MasterVolume);
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume", 1f));

        SettingsUI_Manager ui = Play.Find<SettingsUI_Manager>("SettingsPanel");
        // The renderer asset comes from the UI manager's private urpAsset field; its private
        // default renderer index is 1 with post-processing off and 0 with it on.
        var urp = Peek.Field<object>(ui, "urpAsset");
        game.Do("click Video", "toggle PostProcessing off");
        Assert.Equal(1, Peek.Field<int>(urp, "m_DefaultRendererIndex"));
        Assert.False(Play.Find<Volume>("Global Volume").enabled);
        Assert.False(SettingsManager.Instance.GetUsePostProcessing());

        // Turning tank controls off while on keyboard and mouse stores the choice for that device
        // category, and that choice is the one in use.
        game.Do("click Controls", "toggle TankControls off");
        Assert.Equal("Input Device: Keyboard & Mouse", Play.Text("DeviceLabel"));
        Assert.False(SettingsManager.Instance.GetTankPreference(SettingsManager.InputCategory.KeyboardMouse));
        Assert.False(SettingsManager.Instance.GetUseTankControls());

        // Reset must bring back master 100, renderer 0 and the enabled global volume.
        game.Do("click Reset", "click Audio");
        Assert.Equal(100f, Play.Find<Slider>("Master").value);
        Assert.Equal(0, Peek.Field<int>(urp, "m_DefaultRendererIndex"));
        Assert.True(Play.Find<Volume>("Global Volume").enabled);
    }

    [Fact]
    public void PlayerNameIsCheckedAndScoresAreListed()
    {
        Play.Start();
        // Naming needs a signed-in player and the loaded profanity list, so the test waits for
        // both.
        Assert.True(Play.Until(() => AuthenticationService.Instance.IsSignedIn && ProfanityFilter.RemoteListLoaded));
        LeaderboardManager board = LeaderboardManager.instance;

        Assert.Equal("Name cannot be empty.", Peek.Await(board.SetPlayerNameAsync("  ")).Message);
        // A digit standing in for a letter must still be caught.
        Assert.Equal("Name contains inappropriate language.", Peek.Await(board.SetPlayerNameAsync("Stup1d Driver")).Message);
        var named = Peek.Await(board.SetPlayerNameAsync("Captain Cod"));
        Assert.True(named.Success);
        Assert.Equal("Captain Cod", named.CleanName);
        // The service stores the name with "#" and four digits; CleanName is the name as typed.
        Assert.Matches(@"^Captain Cod#\d{4}$", board.GetRawPlayerName());

        // AddScore's task is polled through Until so the game keeps running while it completes.
        Play.Until(() => board.AddScore(70).IsCompleted);
        var scores = Peek.Await(board.GetScores());
        Assert.Equal(70, Assert.Single(scores.Results).Score);
        // GetScores must also keep the page it fetched as the cached scores.
        Assert.Same(scores, board.GetCachedScores());
    }

    [Fact]
    public void LeaderboardScreenShowsLoadingRowsAndTheEmptyBoard()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        string board = Path.Combine(data, "leaderboards.json");
        // A board file holding only "{" cannot be parsed, so fetching fails and the screen shows
        // the error row.
        File.WriteAllText(board, "{");
        Commands game = Play.Start(dataPath: data);
        game.Do("click Leaderboard", "wait 0.1");
        Assert.Equal("Could not load scores.", Play.Text("Entry"));

        File.Delete(board);
        game.Do("click Back", "wait 0.1");
        // Invoking onClick directly, with no wait, catches the loading row before the fetch
        // finishes.
        Play.Find<Button>("Leaderboard").onClick.Invoke();
        Assert.Equal("Loading Scores...", Play.Text("Entry"));
        game.Do("wait 0.1");
        Assert.Equal("No scores yet. Be the first!", Play.Text("Entry"));
        Play.Until(() => LeaderboardManager.instance.AddScore(20).IsCompleted);

        // A new run signs in as a new player, whose 35 beats the first player's 20.
        game = Play.Start(dataPath: data);
        game.Do("wait 0.1");
        Play.Until(() => LeaderboardManager.instance.AddScore(35).IsCompleted);
        game.Do("click Leaderboard", "wait 0.1", "click Back");
        Play.Find<Button>("Leaderboard").onClick.Invoke();
        // Right after reopening, the template Entry is hidden, so no loading text shows, and four
        // clones exist; 0.1 s later exactly two rows remain, one per player.
        Assert.False(Play.Shown("Entry"));
        Assert.Equal(4, Engine.All<TMP_Text>().Count(t => t.name == "Entry(Clone)"));
        game.Do("wait 0.1");
        TMP_Text[] rows = Engine.All<TMP_Text>().Where(t => t.name == "Entry(Clone)").ToArray();
        Assert.Equal(2, rows.Length);
        // Rows are numbered from 1 although the service ranks from 0; this player set no name, so
        // the row shows the player id, marked "(You)" and yellow.
        Assert.Equal($"1. {AuthenticationService.Instance.PlayerId} (You) | Score: 35", rows[0].text);
        Assert.Equal(Color.yellow, rows[0].color);
        Assert.EndsWith("| Score: 20", rows[1].text);
        Assert.Equal(Color.white, rows[1].color);
    }

    [Fact]
    public void BadWordsFromTheLocalListAreRefused()
    {
        Play.Start();
        Assert.True(Play.Until(() => ProfanityFilter.RemoteListLoaded));
        // Dots between letters and a digit for a letter do not hide a listed word, and the whole
        // name is reported; a listed word inside a longer word is found and only that word is
        // reported.
        Assert.True(ProfanityFilter.IsProfane("L.0.S.E.R", out string whole));
        Assert.Equal("L.0.S.E.R", whole);
        Assert.True(ProfanityFilter.IsProfane("Mr Scrappy", out string part));
        Assert.Equal("crap", part);
        Assert.False(ProfanityFilter.IsProfane("Captain Cod", out _));
    }

    [Fact]
    public void OnScreenControlsOnlyOnAPhone()
    {
        // A phone start must show MobileControls and PauseButton; a desktop start must hide both.
        StartGame(mobile: true);
        Assert.True(Play.Shown("MobileControls") && Play.Shown("PauseButton"));
        StartGame();
        Assert.False(Play.Shown("MobileControls") || Play.Shown("PauseButton"));
    }

    [Fact]
    public void DropdownSampleShowsTheSelection()
    {
        Play.Start();
        var sample = new GameObject("Sample").AddComponent<DropdownSample>();
        var text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        var plain = new GameObject("Plain").AddComponent<TMP_Dropdown>();
        var withPlaceholder = new GameObject("WithPlaceholder").AddComponent<TMP_Dropdown>();
        // The three references go into the sample by field name before any click.
        sample.Set("text", text).Set("dropdownWithoutPlaceholder", plain).Set("dropdownWithPlaceholder", withPlaceholder);
        withPlaceholder.value = 2;
        // The dropdown without a placeholder stays at 0 and the other is at 2, giving "0 - 2"; at
        // -1 the placeholder dropdown has no choice, so an error is shown instead.
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n0 - 2", text.text);
        withPlaceholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", text.text);
    }
}
