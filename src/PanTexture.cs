/*
 * Scrolls the renderer's material texture sideways each frame. The speed is scaled by the
 * texture's width relative to the flat line's texture height, and the camera's horizontal movement
 * is added so the surface shifts with it.
 */
using UnityEngine;

public class PanTexture : MonoBehaviour
{
    public float roadSpeed = 3.0f;
    public float cameraXMultiplier = 1.0f;

    private Material roadSurfaceMaterial;
    private float roadTextureSpeed;
    private MeshRenderer meshRenderer;
    RugsPolyFlatLine flatLine;

    Vector3 tv;
    // Use this for initialization
    void Awake()
    {

    }

    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        // Reading renderer.material gives this renderer its own material copy, so offset changes
        // here affect only this object.
        roadSurfaceMaterial = meshRenderer.material;
        flatLine = GetComponent<RugsPolyFlatLine>();

        roadTextureSpeed = flatLine.textureHeight / roadSurfaceMaterial.mainTexture.width;
        // The result is the texture width divided by textureHeight; for example, a width of 512
        // and a textureHeight of 2 give 256.
        roadTextureSpeed = 1.0f / roadTextureSpeed;

        if (cameraTransform != null)
        {
            lastX = cameraTransform.position.x;
        }
    }

    public Transform cameraTransform;
    float lastX = 0;
    float xDis = 0;

    // Update is called once per frame
    float roadScrollAmount;

    void Update()
    {
        roadScrollAmount = roadTextureSpeed * roadSpeed * Time.deltaTime;
        if (cameraTransform != null)
        {
            // A camera moving toward +x gives a negative xDis, so with a positive
            // cameraXMultiplier the offset moves against the camera's motion.
            xDis = lastX - cameraTransform.position.x;
            lastX = cameraTransform.position.x;
            roadScrollAmount += xDis * cameraXMultiplier;

        }

        roadSurfaceMaterial.mainTextureOffset += Vector2.right * roadScrollAmount;

    }

    //checks to see if a position is on the road
    private bool isPointOnRoad(Vector3 position)
    {
        return true;
    }
}
