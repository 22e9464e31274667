using UnityEngine;

/// <summary>
/// Counts each working day down in game time; when it runs out the next day starts.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    private const float dayLength = 90f;
    public float gameTimer = dayLength;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        gameTimer -= Time.deltaTime;
        if (gameTimer <= 0f)
        {
            GameController.instance.dayCounter++;
            gameTimer = dayLength;
        }
    }
}
