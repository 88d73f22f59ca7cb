/*
 * Counts the shown score up toward a target one point per tick, where a tick needs more than
 * delayCountingTime seconds to pass; a delay of zero gives one point per frame.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TextMeshProUGUI))]
public class ScoreCounter : MonoBehaviour
{
    [SerializeField] private float delayCountingTime = 0f;
    [SerializeField] private int currentValue = 0;
    private float elapsedTime = 0;
    private bool startCounting = false;
    private int targetValue = 0;
    private TextMeshProUGUI scoreText;
    private int step = 1;


	// Use this for initialization
	void Start ()
	{
	    scoreText = GetComponent<TextMeshProUGUI>();
	}
	
	// Update is called once per frame
	void Update () {
		if(startCounting)
        {
            elapsedTime = elapsedTime + Time.deltaTime;
            if(elapsedTime > delayCountingTime)
            {
                elapsedTime = 0f;
                currentValue += step;
                // The final tick clamps to the target, so the count never overshoots it.
                if(currentValue >= targetValue)
                {
                    startCounting = false;
                    currentValue = targetValue;
                }
                scoreText.text = currentValue.ToString();
            }
        }
	}

    /// <summary>
    /// Sets the shown value at once without starting a count; needs Start to have fetched the text
    /// component.
    /// </summary>
    public void InitScore(int score)
    {
        currentValue = score;
        scoreText.text = currentValue.ToString();
    }
    
    /// <summary>
    /// Bonuses that arrive during a count add to the target, not to the shown value: at 12 heading
    /// for 15, AddScore(4) aims for 19.
    /// </summary>
    public void AddScore(int scoreBonus)
    {
        if (startCounting)
        {
            targetValue = targetValue + scoreBonus;
        }
        else
        {
            targetValue = currentValue + scoreBonus;
        }
        startCounting = true;
    }
}
