/*
 * Draws a flat shadow sprite under this object on the table, fading and growing it as the object
 * rises.
 */
using UnityEngine;

public class SimpleShadow : MonoBehaviour
{
    public Sprite shadowSprite;
    public float radius;

    SpriteRenderer spriteRenderer;

    Vector3 newPosition;
    public float startScale;
    GameObject shadow;

    Color colorLight;
    Color colorDark;
    public Material mat;

    public float maxShadowHeight = 50;

    // Start is called before the first frame update
    void Start()
    {
        shadow = new GameObject();
        spriteRenderer = shadow.AddComponent<SpriteRenderer>();
        if(mat != null)
        {
            spriteRenderer.material = mat;
        }
        spriteRenderer.sprite = shadowSprite;

        // The shadow's height is fixed once from the table at the start position. Update only
        // moves it in x and z.
        newPosition = gameObject.transform.position;
        //we want newPosition set to the y of the table for drawing: 
        newPosition.y = TableManager.instance.GetTableYAtXZ(newPosition.x, newPosition.z, 1000f, false) + .1f;

        shadow.transform.localEulerAngles = Vector3.right * 90;

        colorDark = colorLight = Color.white;
        colorLight.a = 0;
        colorDark.a = 0.3f;
    }

    // Update is called once per frame
    void Update()
    {
        newPosition.x = gameObject.transform.position.x;
        newPosition.z = gameObject.transform.position.z + 1;

        shadow.transform.position = newPosition;

        // The height over the table plus radius is capped and divided by maxShadowHeight. With the
        // default of 50 and a height of 25, this gives 0.5, so alpha is 0.15 and scale is 1.3
        // times startScale.
        float shadowHeightPercent = Mathf.Min(maxShadowHeight, gameObject.transform.position.y - newPosition.y + radius);

        shadowHeightPercent /= maxShadowHeight;

        spriteRenderer.color = Color.Lerp(colorDark, colorLight, shadowHeightPercent);

        shadowHeightPercent = 1 + shadowHeightPercent * 0.6f;
        shadow.transform.localScale = Vector3.one * shadowHeightPercent * startScale;
    }

    void OnDestroy()
    {
        // The shadow is a separate object with no parent, so it has to be destroyed along with
        // this one.
        GameObject.Destroy(shadow);
    }
}
