/*
 * Slides this object's material texture by how far the object moved over the ground plane since
 * the last frame, using world x for texture u and world z for texture v, each scaled by its
 * multiplier.
 */
using UnityEngine;

public class PanTextureWithMotion : MonoBehaviour
{
    public Vector2 multipliers = Vector2.one;
    MeshRenderer meshRenderer;
    Material myMaterial;
    Vector3 tv;

    Vector2 lastPosition;
    Vector2 tv2;
    // Use this for initialization
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        myMaterial = meshRenderer.material;
    }

    private void LateUpdate()
    {
        tv2.x = transform.position.x;
        tv2.y = transform.position.z;
        myMaterial.mainTextureOffset += (Vector2.Scale(tv2 - lastPosition, multipliers));
        // lastPosition starts at zero, so the first frame shifts the texture by the full starting
        // x and z.
        lastPosition = tv2;
    }

}
