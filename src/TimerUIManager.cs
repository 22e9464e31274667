/*
 * Each frame, converts the remaining gameTimer into a clock time between 9 AM and 5 PM and shows
 * it with the day number.
 */
using UnityEngine;
using TMPro;
public class TimerUIManager: MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI timerText;
    const float startHour = 9f;
    const float endHour = 17f;
    const float totalSeconds = 90f;

    void Update()
    {
        if (GameManager.instance != null)
        {
            float elapsedGameTime = totalSeconds - GameManager.instance.gameTimer;
            // Maps 90 seconds onto 8 hours: a gameTimer of 45 gives 45 elapsed and 13.0, shown as
            // 01:00 PM.
            float currentHour = startHour + ((endHour - startHour) * (elapsedGameTime / totalSeconds));

            int hour = Mathf.FloorToInt(currentHour);
            int minutes = Mathf.FloorToInt((currentHour - hour) * 60f);
            // Rounds down to tens, so 18 minutes show as 10.
            minutes = (minutes / 10) * 10;

            int display = hour % 12;
            if (display == 0) display = 12;
            string period = hour < 12 ? "AM" : "PM";
            timerText.text = $"Day {GameController.instance.dayCounter} - {display:00}:{minutes:00} {period}";
        }
    }
}
