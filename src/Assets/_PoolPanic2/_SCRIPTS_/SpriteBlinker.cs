/*
 * Blinks a sprite. After a random wait between minBlinkTime and maxBlinkTime, it shows blinkSprite
 * for blinkLength seconds, then restores the original sprite.
 */
using UnityEngine;

using Rugs;

public class SpriteBlinker : MonoBehaviour
{
    SpriteRenderer sr;   

    public float minBlinkTime = 0.5f, maxBlinkTime = 6.0f, blinkLength = 0.2f;
    float timeBeforeBlink, timeUntilBlinkEnd;
    public Sprite blinkSprite;  
    Sprite origSprite; 

    void Start()
    {
        sr = GetComponent<SpriteRenderer>();  

        origSprite = sr.sprite;

        timeBeforeBlink = UnityEngine.Random.Range(minBlinkTime, maxBlinkTime);  
    }

    void Update()
    {
        // The wait is already redrawn when the blink starts, and it is frozen while the blink
        // shows, so it only counts down once the blink ends.
        if(timeUntilBlinkEnd > 0)
        {   
            timeUntilBlinkEnd -= Time.deltaTime;  

            if(timeUntilBlinkEnd <= 0)
                sr.sprite = origSprite; 

            return;
        }

        timeBeforeBlink -= Time.deltaTime; 
        if(timeBeforeBlink <= 0)
        {   
            timeBeforeBlink = UnityEngine.Random.Range(minBlinkTime, maxBlinkTime);  
            timeUntilBlinkEnd = blinkLength;
            sr.sprite = blinkSprite;  
        }
    }
}
