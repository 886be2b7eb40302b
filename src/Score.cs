using UnityEngine;
using UnityEngine.UI;

public class Score : MonoBehaviour
{
    public Text scoreText;

    private int score;

    /// <summary>
    /// Each egg that falls into the nest adds its current points.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        score += other.GetComponent<PointMultiplier>().GetCurrentPoint();

        // Zero-padded to four digits like the high score, e.g. 7 becomes "0007".
        scoreText.text = score.ToString("D4");
    }

    public int Get()
    {
        return score;
    }
}
