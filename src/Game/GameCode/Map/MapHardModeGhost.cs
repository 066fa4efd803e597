using UnityEngine;

public class MapHardModeGhost : MonoBehaviour
{
    float h;
    float s;
    float v;
    public SpriteRenderer spriteRender;

    // Use this for initialization
    void Awake()
    {
    }

    void Start()
    {
        if (!GameController.Instance.saveData.hardMode)
        {
            gameObject.SetActive(false);
            return;
        }
        Color.RGBToHSV(spriteRender.color, out h, out s, out v);

    }

    // Update is called once per frame
    void Update()
    {
        h = (h + Time.deltaTime * 0.5f) % 1;
        spriteRender.color = Color.HSVToRGB(h, s, v);
        //changes the colors, cycling through HSV hues
    }
}
