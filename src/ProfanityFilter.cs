using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lightweight client-side profanity checker with runtime editability + remote list.
/// Totally subjective list of words, third party irrelevant 
/// also editable 
/// </summary>
public static class ProfanityFilter
{
    // Raw banned list (can be added to at runtime)
    private static readonly HashSet<string> BannedWordsRaw = new HashSet<string>()
    {
        
    };

    // Substrings that are refused anywhere, also inside a larger token (eg "ahole")
    private static readonly HashSet<string> BannedSubstringsRaw = new HashSet<string>()
    {
    };

    // Normalized internal sets (recomputed when adding entries)
    private static readonly HashSet<string> NormalizedBannedWords;
    private static readonly HashSet<string> NormalizedBannedSubstrings;

    private static bool remoteLoaded;
    private static bool remoteLoadFailed;
    private static string lastRemoteError;
    
    public static bool ExactWordsAlsoMatchAsSubstring = true;
 

    // If you want to also treat a banned single word as a bad word when it appears inside a longer token:
    // e.g. "skanker" will match "skankerr123":
    // Recommendation: keep this option in (it can help catch them trying to obfuscate words), 
    // but remove whenever something important is accidentally blocked. 
    public const int MinExactWordSubstringLength = 3;

    // Characters to strip when we normalize (keeps letters & digits)
    private static readonly Regex StripCharsRegex = new Regex(@"[^a-z0-9]", RegexOptions.Compiled);

    // Simple leet mapping
    private static readonly Dictionary<char, char> LeetMap = new Dictionary<char, char>
    {
        ['0'] = 'o',
        ['1'] = 'i',
        ['3'] = 'e',
        ['4'] = 'a',
        ['5'] = 's',
        ['7'] = 't',
        ['@'] = 'a',
        ['$'] = 's'
    };

    /// <summary>
    /// Runs before any member is used; both raw sets are filled by their initializers first, so the
    /// normalized sets start as their normalized copies.
    /// </summary>
    static ProfanityFilter()
    {
        // Build initial normalized sets
        NormalizedBannedWords = new HashSet<string>(BannedWordsRaw.Select(Normalize));
        NormalizedBannedSubstrings = new HashSet<string>(BannedSubstringsRaw.Select(Normalize));
    }

    // ---------------- Public API ----------------

    /// Returns true if text contains a banned token.
    /// (Exact tokens, substrings, optional word-in-token contains.)
    public static bool IsProfane(string input, out string matchedToken)
    {
        matchedToken = null;
        if (string.IsNullOrWhiteSpace(input)) return false;

        // Quick whole-name pass (normalized)
        string whole = Normalize(input);
        // Whole-input check runs on the normalized string with separators stripped, so "b a d" or
        // "b.a.d" collapse to one word before matching.
        if (NormalizedBannedWords.Contains(whole))
        {
            // On a whole-name hit the caller gets the original input back, not the normalized
            // form; later passes return a banned entry or a piece instead.
            matchedToken = input;
            return true;
        }

        // Substring anywhere (normalized)
        foreach (var bad in NormalizedBannedSubstrings)
        {
            if (whole.Contains(bad))
            {
                matchedToken = bad;
                return true;
            }
        }
        // Exact matches happen even if they are contained as part of another word
        if (ExactWordsAlsoMatchAsSubstring)
        {
            // Entries shorter than MinExactWordSubstringLength are skipped here, so a two-letter
            // word blocks only when it is the whole name or a whole piece.
            foreach (var word in NormalizedBannedWords)
            {
                if (word.Length < MinExactWordSubstringLength) continue;
                if (whole.Contains(word))
                {
                    matchedToken = word;
                    return true;
                }
            }
        }

        // Tokenize
        var pieces = Tokenize(input);

        // Pieces are checked only if the whole-string passes found nothing; with
        // ExactWordsAlsoMatchAsSubstring on, any hit here was already a hit on the joined string.
        foreach (var piece in pieces)
        {
            string norm = Normalize(piece);

            if (NormalizedBannedWords.Contains(norm))
            {
                matchedToken = piece;
                return true;
            }

            foreach (var bad in NormalizedBannedSubstrings)
            {
                if (norm.Contains(bad))
                {
                    matchedToken = piece;
                    return true;
                }
            }

            if (ExactWordsAlsoMatchAsSubstring)
            {
                foreach (var word in NormalizedBannedWords)
                {
                    if (word.Length < MinExactWordSubstringLength) continue;
                    if (norm.Contains(word))
                    {
                        matchedToken = piece;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private static IEnumerable<string> Tokenize(string s)
    {
        // Splits only on space, underscore, hyphen and dot; other punctuation stays inside a piece
        // and is removed later by Normalize.
        return s.Split(new[] { ' ', '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string Normalize(string s)
    {
        // Lowercasing must come before the leet map and the strip, because StripCharsRegex keeps
        // only a-z and 0-9.
        s = s.ToLowerInvariant();

        var sb = new StringBuilder(s.Length);
        foreach (var c in s)
        {
            // Mapped digits become letters, so "h3ll0" normalizes to "hello"; digits with no
            // mapping, such as 2, 6, 8 and 9, stay as digits.
            if (LeetMap.TryGetValue(c, out var mapped))
                sb.Append(mapped);
            else
                sb.Append(c);
        }
        // Anything outside a-z0-9 is dropped, including accented and non-Latin letters, so an
        // input made only of those normalizes to an empty string.
        return StripCharsRegex.Replace(sb.ToString(), "");
    }

    public static void AddBannedWord(string word)
    {
        if (string.IsNullOrWhiteSpace(word)) return;
        word = word.ToLowerInvariant();
        // Raw and normalized sets are updated together; a word that normalizes to nothing (only
        // symbols) is left out of both, as it would match any name made only of separators.
        string normalized = Normalize(word);
        if (normalized.Length > 0 && BannedWordsRaw.Add(word))
            NormalizedBannedWords.Add(normalized);
    }

    public static void AddBannedSubstring(string sub)
    {
        if (string.IsNullOrWhiteSpace(sub)) return;
        sub = sub.ToLowerInvariant();
        // An empty substring would be inside every name.
        string normalized = Normalize(sub);
        if (normalized.Length > 0 && BannedSubstringsRaw.Add(sub))
            NormalizedBannedSubstrings.Add(normalized);
    }
    
    /// <summary>
    /// True only after a successful load; a failure on a later call, such as an empty URL, makes
    /// this false even though the loaded entries stay in the sets.
    /// </summary>
    public static bool RemoteListLoaded => remoteLoaded && !remoteLoadFailed;
    public static string LastRemoteError => lastRemoteError;
    [System.Serializable]
    private class RemoteProfanityPayload
    {
        public List<string> exact;   // Whole normalized tokens to block
        public List<string> substr;  // Substrings to block anywhere
    }

    public static async Task<bool> LoadRemoteAsync(string url, int timeoutSeconds = 10)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            lastRemoteError = "URL empty.";
            remoteLoadFailed = true;
            return false;
        }
        // Loads at most once; after success further calls return true without a request, while
        // after a failure the next call tries again.
        if (remoteLoaded) return !remoteLoadFailed;

        using (var req = UnityWebRequest.Get(url))
        {
            req.timeout = timeoutSeconds;

            // Awaiting the request operation relies on an awaiter for it being available in the
            // project.
            await req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                lastRemoteError = "Network error: " + req.error;
                remoteLoadFailed = true;
                Debug.LogWarning("[ProfanityFilter] Remote load failed: " + lastRemoteError);
                return false;
            }

            try
            {
                string text = req.downloadHandler.text;
                // Text is treated as JSON only when it starts with { or [ after leading
                // whitespace; anything else is parsed line by line.
                if (IsJson(text))
                {
                    LoadFromJson(text);
                }
                else
                {
                    LoadFromPlainText(text);
                }

                // Entries added before an exception in the loaders stay in the sets, so a failed
                // parse can still leave part of a list applied.
                remoteLoaded = true;
                remoteLoadFailed = false;
                Debug.Log($"[ProfanityFilter] Remote profanity list loaded. Words={BannedWordsRaw.Count} Subs={BannedSubstringsRaw.Count}");
                return true;
            }
            catch (Exception ex)
            {
                lastRemoteError = "Parse error: " + ex.Message;
                remoteLoadFailed = true;
                Debug.LogWarning("[ProfanityFilter] Remote list parse failed: " + lastRemoteError);
                return false;
            }
        }
    }

    private static bool IsJson(string s)
    {
        s = s.TrimStart();
        return s.StartsWith("{") || s.StartsWith("[");
    }

    private static void LoadFromJson(string json)
    {
        // Use Unity JsonUtility – expects object with optional lists.
        var payload = JsonUtility.FromJson<RemoteProfanityPayload>(json);
        if (payload == null)
            throw new Exception("Invalid JSON payload.");

        if (payload.exact != null)
            foreach (var w in payload.exact)
                AddBannedWord(w);

        if (payload.substr != null)
            foreach (var s in payload.substr)
                AddBannedSubstring(s);
    }

    private static void LoadFromPlainText(string text)
    {
        var lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var rawLine in lines)
        {
            // Trimmed and lowercased first, so "SUBSTR:" and indented "#" lines are recognised
            // too.
            var line = rawLine.Trim().ToLowerInvariant();
            if (line.Length == 0) continue;
            if (line.StartsWith("#")) continue; // comment marker

            // substr: prefix denotes substring
            if (line.StartsWith("substr:"))
            {
                var token = line.Substring("substr:".Length).Trim();
                if (token.Length > 0)
                    AddBannedSubstring(token);
            }
            else
            {
                // default: exact word(s)
                AddBannedWord(line);
            }
        }
    }
}
