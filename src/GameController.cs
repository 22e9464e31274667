using UnityEngine;

/// <summary>
/// One sits in every scene, so each new game starts on day 1 with a score of 0.
/// </summary>
public class GameController : MonoBehaviour
{
    public static GameController instance;

    public int dayCounter = 1;
    public int TotalScoreForRun;

    private void Awake()
    {
        instance = this;
    }

    public void PauseGame()
    {
        Time.timeScale = 0f;
    }

    public void ResumeGame()
    {
        Time.timeScale = 1f;
    }
}
