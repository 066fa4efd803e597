/*
 * Fits a speech bubble sprite around its TextMeshPro text. ChangeText activates the text, sets the
 * string for the given word and resizes the bubble. UpdateBubble forces a mesh rebuild so the text
 * bounds are current, then sets the sprite size to those bounds plus padding.
 */
using UnityEngine;
using TMPro;

public class SpeechBubbleSprite : MonoBehaviour
{
    public TextMeshPro textField;
    public Vector2 padding;
    
    SpriteRenderer sr;
    Vector2 size = Vector2.zero;


    public bool updateOnStart = false;

    void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
    }

    // Start is called before the first frame update
    void Start()
    {
        if(textField.gameObject.activeInHierarchy && updateOnStart)
            UpdateBubble();
    }

    void UpdateBubble()
    {
        textField.ForceMeshUpdate();
        size.x = textField.bounds.size.x;
        size.y = textField.bounds.size.y;

        sr.size = size + padding;
    }

    public void ChangeText(PoolPanicLanguage.Words word)
    {
        textField.gameObject.SetActive(true);
        textField.text = PoolPanicLanguage.GetText(word);
        UpdateBubble(); 
    } 
}
