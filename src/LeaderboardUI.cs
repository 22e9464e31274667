/*
 * Shows the leaderboard panel by drawing any cached page at once and then replacing it with a
 * fresh fetch from LeaderboardManager. One inactive text object, entryTemplate, serves both as the
 * status line for loading, error and empty messages and as the template cloned for each score row
 * under contentParent.
 */
using UnityEngine;
using TMPro;
using Unity.Services.Leaderboards.Models;
using System.Threading.Tasks;
using Unity.Services.Authentication;

public class LeaderboardUI : MonoBehaviour
{
    // Inner class to parse metadata JSON (optional)
    [System.Serializable]
    private class MetadataHelper
    {
       public string wave;
    }

    [Header("UI Elements")]
    [SerializeField] private GameObject leaderboardPanel;
    [SerializeField] private TextMeshProUGUI entryTemplate;
    [SerializeField] private Transform contentParent;

    [Header("Display Options")]
    [SerializeField] private Color playerEntryColor = Color.yellow;

    private Color defaultEntryColor;

    void Start()
    {
        if (entryTemplate != null)
        {
            // The template's colour is saved before any row is drawn so rows for other players can
            // be reset to it, while playerEntryColor marks the current player's row.
            defaultEntryColor = entryTemplate.color;
            entryTemplate.gameObject.SetActive(false);
        }
        leaderboardPanel.SetActive(false);
    }

    public async void ShowLeaderboard()
    {
        leaderboardPanel.SetActive(true);

        // Show cached scores immediately
        var cachedScores = LeaderboardManager.instance.GetCachedScores();
        if (cachedScores != null)
        {
            PopulateUI(cachedScores);
        }
        else
        {
            // Show loading message
            entryTemplate.gameObject.SetActive(true);
            entryTemplate.text = "Loading Scores...";
        }

        // Refresh data in background
        await RefreshScores();
    }
    
    public void HideLeaderboard()
    {
        leaderboardPanel.SetActive(false);
    }

    private async Task RefreshScores()
    {
        var scores = await LeaderboardManager.instance.GetScores();
        if (scores != null)
        {
            PopulateUI(scores);
        }
        else
        {
            entryTemplate.gameObject.SetActive(true);
            entryTemplate.text = "Could not load scores.";
        }
    }

    private void PopulateUI(LeaderboardScoresPage scores)
    {
        entryTemplate.gameObject.SetActive(false);
        // Every child except the template is destroyed, so rows from an earlier draw do not pile
        // up when a cached page and then a fresh page are drawn in turn.
        foreach (Transform child in contentParent)
        {
            if (child != entryTemplate.transform)
                Destroy(child.gameObject);
        }

        if (scores.Results.Count == 0)
        {
            entryTemplate.gameObject.SetActive(true);
            entryTemplate.text = "No scores yet. Be the first!";
            return;
        }

        var curPlayerId = AuthenticationService.Instance.PlayerId;

        foreach (var entry in scores.Results)
        {
            // Clones copy the template's inactive state, which is why each row is activated only
            // after its text and colour are set.
            var newEntry = Instantiate(entryTemplate, contentParent);

            // Parse metadata (e.g. wave)
            if (!string.IsNullOrEmpty(entry.Metadata))
                JsonUtility.FromJson<MetadataHelper>(entry.Metadata);

            // Name shown is whatever the leaderboard entry has (no re-querying display names)
            string name = entry.PlayerName;

            // The current player is matched by player id, not by name, so rows of other players
            // with the same name are not marked.
            if (entry.PlayerId == curPlayerId)
            {
                name += " (You)";
                newEntry.color = playerEntryColor;
            }
            else
            {
                newEntry.color = defaultEntryColor;
            }

            // Rank is zero-based, so rank 0 for "Bob" with score 500 reads "1. Bob | Score: 500".
            newEntry.text = $"{entry.Rank + 1}. {name} | Score: {entry.Score}";
            newEntry.gameObject.SetActive(true);
        }
    }
}
