// Stand-in for Unity Gaming Services (not the real services): sign-in, leaderboards and remote config
// done on this machine, the board and the config kept as JSON files under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Leaderboards.Models;
using Unity.Services.RemoteConfig;
using UnityEngine;

namespace Unity.Services.Core
{
    public enum ServicesInitializationState { Uninitialized, Initializing, Initialized }

    public static class UnityServices
    {
        public static ServicesInitializationState State { get; private set; }

        public static async Task InitializeAsync()
        {
            State = ServicesInitializationState.Initializing;
            await Task.Yield();
            State = ServicesInitializationState.Initialized;
        }

        /// <summary>
        /// Not a member of Unity's UnityServices: it resets the state and replaces all three
        /// service instances, so sign-ins, names and fetched config are dropped.
        /// </summary>
        internal static void Forget()
        {
            State = ServicesInitializationState.Uninitialized;
            AuthenticationService.Instance = new AuthenticationService();
            LeaderboardsService.Instance = new LeaderboardsService();
            RemoteConfigService.Instance = new RemoteConfigService();
        }
    }

    public class RequestFailedException : Exception
    {
        public RequestFailedException(int errorCode, string message) : base(message) { ErrorCode = errorCode; }

        public int ErrorCode { get; }
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; internal set; } = new AuthenticationService();

        public bool IsSignedIn => PlayerId != null;
        public string PlayerId { get; private set; }
        public string PlayerName { get; private set; }

        /// <summary>Each anonymous sign-in is a new player.</summary>
        public async Task SignInAnonymouslyAsync()
        {
            await Task.Yield();
            // A second call while signed in just replaces the id here, whereas Unity's service
            // refuses a sign-in while a player is already signed in.
            PlayerId = Guid.NewGuid().ToString("N");
        }

        /// <summary>Stores the name with "#" and four digits, as the service does.</summary>
        public async Task<string> UpdatePlayerNameAsync(string playerName)
        {
            await Task.Yield();
            if (!IsSignedIn) throw new Core.RequestFailedException(401, "Player is not signed in.");
            PlayerName = $"{playerName}#{new System.Random().Next(10000):D4}";
            return PlayerName;
        }
    }
}

namespace Unity.Services.Leaderboards
{
    public class AddPlayerScoreOptions
    {
        public object Metadata { get; set; }
    }

    public class GetScoresOptions
    {
        public bool IncludeMetadata { get; set; }
    }

    public class LeaderboardsService
    {
        public static LeaderboardsService Instance { get; internal set; } = new LeaderboardsService();

        static string FilePath => Path.Combine(Application.persistentDataPath, "leaderboards.json");

        static Dictionary<string, List<LeaderboardEntry>> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, List<LeaderboardEntry>>>(File.ReadAllText(FilePath))
            : new Dictionary<string, List<LeaderboardEntry>>();

        static async Task<AuthenticationService> SignedIn()
        {
            await Task.Yield();
            if (!AuthenticationService.Instance.IsSignedIn) throw new Core.RequestFailedException(401, "Player is not signed in.");
            return AuthenticationService.Instance;
        }

        /// <summary>Keeps each player's best score and current name.</summary>
        public async Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score, AddPlayerScoreOptions options = null)
        {
            AuthenticationService player = await SignedIn();
            var boards = Load();
            if (!boards.TryGetValue(leaderboardId, out var entries)) boards[leaderboardId] = entries = new List<LeaderboardEntry>();
            LeaderboardEntry entry = entries.Find(e => e.PlayerId == player.PlayerId);
            if (entry == null) entries.Add(entry = new LeaderboardEntry { PlayerId = player.PlayerId, Score = double.MinValue });
            entry.PlayerName = player.PlayerName ?? player.PlayerId;
            if (score > entry.Score)
            {
                entry.Score = score;
                entry.Metadata = JsonSerializer.Serialize(options?.Metadata);
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(boards));
            return entry;
        }

        /// <summary>Entries best first, ranked from 0.</summary>
        public async Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null)
        {
            await SignedIn();
            Load().TryGetValue(leaderboardId, out var entries);
            // Every entry comes back in one page here; Unity's Leaderboards service returns a
            // limited page per call.
            var results = (entries ?? new List<LeaderboardEntry>()).OrderByDescending(e => e.Score).ToList();
            for (int i = 0; i < results.Count; i++)
            {
                results[i].Rank = i;
                if (options?.IncludeMetadata != true) results[i].Metadata = null;
            }
            return new LeaderboardScoresPage { Results = results };
        }
    }
}

namespace Unity.Services.Leaderboards.Models
{
    public class LeaderboardEntry
    {
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public int Rank { get; set; }
        public double Score { get; set; }
        public string Metadata { get; set; }
    }

    public class LeaderboardScoresPage
    {
        public List<LeaderboardEntry> Results { get; set; }
    }
}

namespace Unity.Services.RemoteConfig
{
    public struct ConfigResponse { }

    public class RuntimeConfig
    {
        internal Dictionary<string, JsonElement> values = new Dictionary<string, JsonElement>();

        public bool GetBool(string key, bool defaultValue = false) =>
            values.TryGetValue(key, out var v) && (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) ? v.GetBoolean() : defaultValue;

        public string GetString(string key, string defaultValue = "") =>
            values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
    }

    public class RemoteConfigService
    {
        public static RemoteConfigService Instance { get; internal set; } = new RemoteConfigService();

        public event Action<ConfigResponse> FetchCompleted;
        public RuntimeConfig appConfig { get; } = new RuntimeConfig();

        /// <summary>Loads remote-config.json under persistentDataPath (no file: no keys), then raises FetchCompleted.</summary>
        public void FetchConfigs<TUser, TApp>(TUser userAttributes, TApp appAttributes) where TUser : struct where TApp : struct
        {
            // Both attribute arguments are ignored, and FetchCompleted is raised before this
            // returns, so a handler added after the call never runs; Unity's service raises it
            // when the request completes.
            string file = Path.Combine(Application.persistentDataPath, "remote-config.json");
            appConfig.values = File.Exists(file)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
                : new Dictionary<string, JsonElement>();
            FetchCompleted?.Invoke(new ConfigResponse());
        }
    }
}
