/*
 * Pushes the chosen texture onto the renderer's material every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimateTextureImage : MonoBehaviour
{
    public Texture Texture;

    private Renderer renderer;

    void Awake()
    {
        renderer = GetComponent<Renderer>();
    }

    void OnValidate()
    {
        renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        // Writing to sharedMaterial changes the shared material itself, so every renderer using it
        // shows this texture.
        renderer.sharedMaterial.mainTexture = Texture;
    }
}
