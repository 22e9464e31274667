/*
 * Wraps Unity Gaming Services for one high-score leaderboard: it signs the player in anonymously,
 * checks and sets display names, submits scores, fetches and caches the score page, and loads a
 * profanity list from Remote Config. Awake keeps the first instance as a persistent singleton and
 * runs sign-in, then name caching, then profanity loading. Each public service call first awaits
 * InitializeUgs, so it works even before Awake has finished, and then checks the sign-in state.
 * cachedScores is filled by GetScores and cleared whenever a new score or name makes it stale.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Core;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;

using Unity.Services.RemoteConfig;      

public partial class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Matches a '#' followed by digits only at the very end, so "Bob#1234" becomes "Bob" while
    /// "Bob#12x" is left alone.
    /// </summary>
    private static readonly Regex DiscriminatorRegex =
        new Regex(@"#\d+$", RegexOptions.Compiled);

    /// <summary>
    /// Whole-string match of one or more letters, digits, spaces, underscores, hyphens or dots; '#'
    /// is not in the set, which is why the discriminator is stripped before this check runs.
    /// </summary>
    private static readonly Regex AllowedCharsRegex =
        new Regex(@"^[A-Za-z0-9 _\-.]+$", RegexOptions.Compiled);
    
    public static LeaderboardManager instance;

    private readonly string leaderboardId = "high_scores";
    private string playerName;

    private LeaderboardScoresPage cachedScores;

    private bool initializing;
    private TaskCompletionSource<bool> initDone;

    // Basic validation limits
    public const int MinNameLength = 3;
    public const int MaxNameLength = 20;
    
    public static string WithoutDiscriminator(string name)
    {
        if (string.IsNullOrEmpty(name)) return name;
        return DiscriminatorRegex.Replace(name, string.Empty);
    }
    

    [UnityEngine.ContextMenu("Add Test Player Score")]
    private void AddTestPlayerScore()
    {
        // Adds a random score between 0 and 10,000 to simulate a player's score
        int testScore = UnityEngine.Random.Range(0, 10000);
        // Random.Range with int bounds excludes the upper bound, so scores run from 0 to 9999; the
        // task is discarded because AddScore logs its own failures.
        _ = AddScore(testScore);
    }

    /// <summary>
    /// instance is set before the first await, so a second copy that wakes while sign-in is still
    /// pending already sees it and is destroyed. The name is cached only after sign-in because it
    /// is read from the signed-in auth session.
    /// </summary>
    private async void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            await InitializeUgs();
            CacheCurrentPlayerName();
            await InitProfanityAsync();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Never throws: failures are logged and the wait still completes, so callers must check
    /// IsSignedIn themselves. The state checks let repeat calls skip work that is already done.
    /// </summary>
    private async Task InitializeUgs()
    {
        // A call made while another init is running waits for that one to finish.
        if (initializing) { await initDone.Task; return; }
        // Set before the first await, so a call that arrives during that await takes the waiting
        // branch above instead of starting a second sign-in.
        initializing = true;
        initDone = new TaskCompletionSource<bool>();
        try
        {
            // Initialize Unity Services if not already initialized
            if (UnityServices.State == ServicesInitializationState.Uninitialized)
            {
                await UnityServices.InitializeAsync();
            }

            // One-time anonymous sign-in
            if (!AuthenticationService.Instance.IsSignedIn)
            {
                await AuthenticationService.Instance.SignInAnonymouslyAsync();
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"[LeaderboardManager] UGS init failed: {e}");
        }
        finally
        {
            initializing = false;
            // Completed even on failure so every waiting caller is released; the next run creates
            // a fresh source.
            initDone.SetResult(true);
        }
    }

    private void CacheCurrentPlayerName()
    {
        var nameFromService = AuthenticationService.Instance.PlayerName;
        // A blank service name leaves playerName unchanged, which stays null if it was never set.
        if (!string.IsNullOrWhiteSpace(nameFromService))
        {
            playerName = nameFromService;
        }
        UnityEngine.Debug.Log($"[LeaderboardManager] Cached player name: {playerName}");
    }

    /// <summary>
    /// Update the authenticated player's display name WITHOUT reauthentication.
    /// Ensures the name shown in leaderboards updates immediately.
    /// </summary>
    public async Task<PlayerNameChangeResult> SetPlayerNameAsync(string newName)
    {
        await InitializeUgs();   // make sure services + anonymous sign-in are done

        // Make sure we're signed in
        if (!AuthenticationService.Instance.IsSignedIn)
            return new PlayerNameChangeResult { Success = false, Message = "Not signed in." };

        // Null becomes empty and surrounding spaces are removed; checks then run in order (empty,
        // strip discriminator, length, characters, profanity) and the first failure returns. For
        // example "  Al#99 " trims to "Al#99", strips to "Al", and fails the three-character
        // minimum.
        newName = newName?.Trim() ?? string.Empty;

        if (string.IsNullOrWhiteSpace(newName))
            return new PlayerNameChangeResult { Success = false, Message = "Name cannot be empty." };

        // Strip old discriminator if user included it
        newName = WithoutDiscriminator(newName);

        // Length is counted after stripping, so "#12" passes the empty check but becomes "" and
        // fails here.
        if (newName.Length < MinNameLength || newName.Length > MaxNameLength)
            return new PlayerNameChangeResult
            {
                Success = false,
                Message = $"Name must be {MinNameLength}-{MaxNameLength} characters."
            };

        if (!AllowedCharsRegex.IsMatch(newName))
            return new PlayerNameChangeResult
            {
                Success = false,
                Message = "Invalid characters. Allowed: letters, numbers, space, _, -, ."
            };
        
        if (ProfanityFilter.IsProfane(newName, out var bad))
            return new PlayerNameChangeResult
                { Success = false, Message = "Name contains inappropriate language.", CleanName = null };

        try
        {
            UnityEngine.Debug.Log($"[LeaderboardManager] Attempting to update player name to '{newName}'...");

            // This updates AuthenticationService.Instance.PlayerName immediately
            await AuthenticationService.Instance.UpdatePlayerNameAsync(newName);

            // Cache locally for quick access
            playerName = AuthenticationService.Instance.PlayerName;
            UnityEngine.Debug.Log($"[LeaderboardManager] Player name updated to '{playerName}'.");

            // Clear cached leaderboard data to force refresh with new name
            cachedScores = null;

            // CleanName comes from GetPlayerName, so it is the service's stored name with its
            // discriminator removed rather than newName itself.
            return new PlayerNameChangeResult
            {
                Success = true,
                Message = "Name updated successfully.",
                CleanName = GetPlayerName()  
            };
        }
        catch (RequestFailedException e)
        {
            return new PlayerNameChangeResult
            {
                Success = false,
                Message = $"Service error ({e.ErrorCode}): {e.Message}"
            };
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"[LeaderboardManager] Failed to set player name: {e}");
            return new PlayerNameChangeResult
            {
                Success = false,
                Message = "Unexpected error setting name."
            };
        }
    }

    public struct PlayerNameChangeResult
    {
        public bool   Success;
        public string Message;
        public string CleanName;
    }

    /// <summary>
    /// Failures, including not being signed in, are only logged, so awaiting callers always carry
    /// on. On success the cache is cleared so the next GetCachedScores returns null until a fetch
    /// succeeds.
    /// </summary>
    public async Task AddScore(int score)
    {
        await InitializeUgs();

        if (!AuthenticationService.Instance.IsSignedIn)
        {
            UnityEngine.Debug.LogWarning("[LeaderboardManager] Cannot add score: not signed in.");
            return;
        }

        var addPlayerScoreOptions = new AddPlayerScoreOptions
        {
            Metadata = new Dictionary<string, string>()
        };

        try
        {
            UnityEngine.Debug.Log($"[LeaderboardManager] Adding score {score} for player '{GetPlayerName()}'.");
            await LeaderboardsService.Instance.AddPlayerScoreAsync(
                leaderboardId, score, addPlayerScoreOptions);

            // Invalidate cache so UI requests fresh data
            cachedScores = null;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"[LeaderboardManager] AddScore failed: {e}");
        }
    }

    /// <summary>
    /// Returns null when not signed in or on any error, leaving the previous cache as it was; only
    /// a successful fetch replaces cachedScores.
    /// </summary>
    public async Task<LeaderboardScoresPage> GetScores()
    {
        await InitializeUgs();

        if (!AuthenticationService.Instance.IsSignedIn)
        {
            UnityEngine.Debug.LogWarning("[LeaderboardManager] Cannot get scores: not signed in.");
            return null;
        }

        try
        {
            var getScoresOptions = new GetScoresOptions
            {
                IncludeMetadata = true
            };

            var scores = await LeaderboardsService.Instance
                .GetScoresAsync(leaderboardId, getScoresOptions);

            cachedScores = scores;
            return scores;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"[LeaderboardManager] GetScores failed: {e}");
            return null;
        }
    }

    /// <summary>
    /// Makes no network call; returns null until a fetch succeeds, and again after AddScore or a
    /// name change clears it.
    /// </summary>
    public LeaderboardScoresPage GetCachedScores() => cachedScores;

    /// <summary>
    /// Current displayed player name without the discriminator (e.g. "Name" for "Name#1234").
    /// </summary>
    public string GetPlayerName()
    {
        // Both name getters copy the live auth name into playerName when it is non-blank and
        // differs, so a name changed elsewhere is picked up on the next read.
        var live = AuthenticationService.Instance.PlayerName;
        if (!string.IsNullOrWhiteSpace(live) && live != playerName)
        {
            playerName = live;
            UnityEngine.Debug.Log($"[LeaderboardManager] Updated local playerName from live auth value: {playerName}");
        }

        return WithoutDiscriminator(playerName);
    }
    
    /// <summary>
    /// Same sync as GetPlayerName, but the discriminator is kept, as in "Name#1234".
    /// </summary>
    public string GetRawPlayerName()
    {
        var live = AuthenticationService.Instance.PlayerName;
        if (!string.IsNullOrWhiteSpace(live) && live != playerName)
        {
            playerName = live;
            UnityEngine.Debug.Log($"[LeaderboardManager] Updated local playerName from live auth value: {playerName}");
        }
        return playerName;
    }
    
    private async Task InitProfanityAsync()
        {
            var tcs = new TaskCompletionSource<bool>();
            // The handler is attached before FetchConfigs is called so the completion is not
            // missed; TrySetResult ignores any later repeat events.
            RemoteConfigService.Instance.FetchCompleted += _ => tcs.TrySetResult(true);
            RemoteConfigService.Instance.FetchConfigs<RCUser, RCApp>(default(RCUser), default(RCApp));
            await tcs.Task;

            // Missing keys fall back to defaults: filtering on, no URL, and the filter's current
            // substring setting.
            bool enabled = RemoteConfigService.Instance.appConfig.GetBool("profanity_enabled", true);
            string remoteUrl = RemoteConfigService.Instance.appConfig.GetString("profanity_url", null);
            ProfanityFilter.ExactWordsAlsoMatchAsSubstring =
                RemoteConfigService.Instance.appConfig.GetBool("profanity_exactAsSubstring",
                    ProfanityFilter.ExactWordsAlsoMatchAsSubstring);

            if (!enabled) return;

            // 1) Remote URL
            bool ok = false;
            // The configured URL is tried first; if it is empty or loading fails, bad-words.txt
            // under StreamingAssets is loaded through the same method.
            if (!string.IsNullOrEmpty(remoteUrl))
                ok = await ProfanityFilter.LoadRemoteAsync(remoteUrl, 10);

            // 2) Local fallback
            if (!ok)
                ok = await ProfanityFilter.LoadRemoteAsync(
                    System.IO.Path.Combine(UnityEngine.Application.streamingAssetsPath, "bad-words.txt"), 10);

            if (!ok) UnityEngine.Debug.LogWarning("Profanity load failed: " + ProfanityFilter.LastRemoteError);
        }
}
