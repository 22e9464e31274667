using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;


/// Manages the display and logic for the in-game pause menu.
public class PauseUI_Manager : MonoBehaviour
{
    [SerializeField] private GameObject pauseUI;
    [SerializeField] private GameObject settingsUI;
    [SerializeField] private LeaderboardUI leaderboardUI;
    // Pause via input
    [SerializeField] private InputActionReference pauseAction;
    [SerializeField] private string gameSceneName;
    [SerializeField] private string creditsSceneName;
    
    // Allows checking if the menu is currently visible.
    private bool isPauseMenuVisible = false;

    [SerializeField] private GameObject firstSelectedPauseMenu;
    [SerializeField] private GameObject firstSelectedSettingsMenu;
    [SerializeField] private GameObject firstSelectedLeaderboardMenu;
    [SerializeField] private EventSystem eventSystem;



    void Start()
    {
        pauseUI.SetActive(false);
        settingsUI.SetActive(false);
        leaderboardUI.HideLeaderboard();
        
        // Set the pausemenu as the default selected menu
        eventSystem.SetSelectedGameObject(firstSelectedPauseMenu);

        // Subscribe to the pause input action
        pauseAction.action.performed += OnPauseAction;
    }

    void OnDestroy()
    {
        // Unsubscribe from the pause input action
        pauseAction.action.performed -= OnPauseAction;
    }

    void OnPauseAction(InputAction.CallbackContext context)
    {
        Debug.Log("Pause action triggered");
        // Toggles on the flag only, so pausing from settings or leaderboard also resumes the game.
        if(isPauseMenuVisible)
            HidePauseMenu();
        else 
            ShowPauseMenu();
    }

    public void ShowPauseMenu()
    {
        pauseUI.SetActive(true);
        settingsUI.SetActive(false);
        // Settings and leaderboard are closed too, so reopening pause always starts on the pause
        // panel.
        leaderboardUI.HideLeaderboard();


        // tell the GameController to pause the game
        GameController.instance.PauseGame();
        // Sets pause as visible
        isPauseMenuVisible = true;
        
        // Pause the music
        AudioManager.Instance.PauseMusic();
            
        // Set focus to the button selected
        eventSystem.SetSelectedGameObject(firstSelectedPauseMenu);
    }

    public void HidePauseMenu()
    {
        pauseUI.SetActive(false);
        settingsUI.SetActive(false);
        leaderboardUI.HideLeaderboard();


        // tell the GameController to un-pause the game
        GameController.instance.ResumeGame();
        // Sets pause as not visible
        isPauseMenuVisible = false;
        
        // Resume the music
        AudioManager.Instance.ResumeMusic();
        
        // Remove focus from the button selected
        // Doing this will prevent double/missing key presses to show/hide menu
        eventSystem.SetSelectedGameObject(null);

    }
   
    public void ShowSettings()
    {
        pauseUI.SetActive(false);
        settingsUI.SetActive(true);
        leaderboardUI.HideLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedSettingsMenu);
    }

    public void ShowLeaderboard()
    {
        pauseUI.SetActive(false);
        settingsUI.SetActive(false);
        leaderboardUI.ShowLeaderboard();
        eventSystem.SetSelectedGameObject(firstSelectedLeaderboardMenu);

    }
    
    public async void GoToMainMenu()
    {
        eventSystem.SetSelectedGameObject(null);
        // The score is submitted before the scene transition; AddScore swallows errors, so the
        // transition always runs.
        await LeaderboardManager.instance.AddScore(GameController.instance.TotalScoreForRun);
        BubbleTransitionManager.Instance.StartTransition(0);
    }

    /// <summary>
    /// Same order as GoToMainMenu: submit first, then go to the credits scene.
    /// </summary>
    public async void Quit()
    {
        // Submit the run's score, then go to the credits
        await LeaderboardManager.instance.AddScore(GameController.instance.TotalScoreForRun);
        BubbleTransitionManager.Instance.StartTransition(2);

        
    }
}
