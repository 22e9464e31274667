using UnityEngine;
using TMPro;

public class Score : MonoBehaviour
{
    public TextMeshProUGUI scoreText;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
 
    private void Start()
    {
    }

    // Update is called every frame, if the MonoBehaviour is enabled
    private void Update()
    {
        // Reads the score every frame, so scoreText and GameController.instance must both be set
        // before this runs.
        scoreText.text = "Score: " + GameController.instance.TotalScoreForRun;
    }
}
