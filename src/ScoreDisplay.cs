using UnityEngine;

public class ScoreDisplay : MonoBehaviour
{

    public static ScoreDisplay Instance { get; private set; }

    public int score = 0;  // Current score (always non-negative)
        
    public GameObject[] scoreImages; 
    public Sprite[] numberSprites;  

    void Awake()
    {
        // Implement singleton pattern
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        UpdateScoreDisplay();
    }

    void UpdateScoreDisplay()
    {
        // Convert score to a string and loop through each character
        string scoreString = score.ToString();
        int scoreLength = scoreString.Length;

        // Show a digit in each used slot and hide the rest
        for (int i = 0; i < scoreImages.Length; i++)
        {
            if (i < scoreLength)
            {
                // Set the corresponding sprite for each digit
                int digit = int.Parse(scoreString[i].ToString());
                scoreImages[i].GetComponent<SpriteRenderer>().sprite = numberSprites[digit];
                scoreImages[i].SetActive(true);
            }
            else
            {
                // Hide unused image slots
                scoreImages[i].SetActive(false);
            }
        }
    }

}
