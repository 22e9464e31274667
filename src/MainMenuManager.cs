/*
 * Drives the main menu by showing one panel at a time (main menu, settings or leaderboard) and
 * moving the EventSystem selection to that panel's first control, so keyboard and gamepad
 * navigation start there. Starting the game and quitting hand off to BubbleTransitionManager with
 * a scene index.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MainMenuManager : MonoBehaviour
{
    [SerializeField] private GameObject mainMenuUI;
    [SerializeField] private GameObject settingsUI;
    [SerializeField] private LeaderboardUI leaderboardUI;
    [SerializeField] private string gameSceneName;
    [SerializeField] private string creditsSceneName;
    [SerializeField] private GameObject firstSelectedMainMenu;
    [SerializeField] private GameObject firstSelectedSettingsMenu;
    [SerializeField] private GameObject firstSelectedLeaderboardMenu;
    [SerializeField] private EventSystem eventSystem;

    private void Start()
    {

        // If any panel is missing, Start stops before hiding panels, selecting a control or
        // starting the music.
        if (mainMenuUI == null || settingsUI == null || leaderboardUI == null)
        {
            Debug.LogError("MainMenuManager: One or more UI references are not set in the inspector.");
            return;
        }

        mainMenuUI.SetActive(true);
        settingsUI.SetActive(false);
        leaderboardUI.HideLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedMainMenu);
        AudioManager.Instance.Play("MainMenuMusic");
        
    }

    public void ShowSettings()
    {
        mainMenuUI.SetActive(false);
        settingsUI.SetActive(true);
        leaderboardUI.HideLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedSettingsMenu);
    }

    public void ShowLeaderboard()
    {
        mainMenuUI.SetActive(false);
        settingsUI.SetActive(false);
        // The leaderboard panel is shown through LeaderboardUI, which also fetches fresh scores in
        // the background.
        leaderboardUI.ShowLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedLeaderboardMenu);

    }
    
    public void ShowMainMenu()
    {
        mainMenuUI.SetActive(true);
        settingsUI.SetActive(false);
        leaderboardUI.HideLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedMainMenu);
    }
    
    public void StartGame()
    {
        // With the bubble effect, the scene will load once the bubble is fully covered, so it's best to have this null.
        eventSystem.SetSelectedGameObject(null);
        
        // 1 for Game, 0 for Main Menu, and 2 for Credits
        BubbleTransitionManager.Instance.StartTransition(1);
    }

    public void Quit()
    {
        // 1 for Game, 0 for Main Menu, and 2 for Credits
        BubbleTransitionManager.Instance.StartTransition(2);
    }
}
