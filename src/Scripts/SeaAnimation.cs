/*
 * Animates a sea surface by driving texture tiling and offset on the first two materials of this
 * object's MeshRenderer. Each frame, accumulated time feeds sine waves mapped into 0..1, which
 * blend between the inspector-set min and max vectors.
 */
using UnityEngine;

public class SeaAnimation : MonoBehaviour
{
    public float multiplier = 2f;
    public float multiplier2 = 2f;

    public Vector2 mat1OffsetMin;
    public Vector2 mat1OffsetMax;
    public Vector2 mat1TileMin;
    public Vector2 mat1TileMax;
    public Vector2 mat2OffsetMin;
    public Vector2 mat2OffsetMax;
    public Vector2 mat2TileMin;
    public Vector2 mat2TileMax;

    float currentTime;
    float currentValue;
    float currentValue2;
    Material mat;
    Material mat2;
    Vector2 matOffset;
    Vector2 matTiling;

    // Start is called before the first frame update
    void Start()
    {
        var renderer = GetComponent<MeshRenderer>();

        // The renderer needs at least two materials, or index 1 is out of range.
        mat = renderer.materials[0];
        mat2 = renderer.materials[1];

        matOffset = Vector2.one;
        matTiling = Vector2.one;
    }

    // Update is called once per frame
    void Update()
    {
        currentTime += Time.deltaTime;
        // Sine's -1..1 range is shifted and halved into 0..1, so a sine of 0 gives 0.5, halfway
        // between min and max.
        currentValue = ((1f + Mathf.Sin(currentTime * multiplier)) * 0.5f);
        currentValue2 = ((1f + Mathf.Sin(currentTime * multiplier2)) * 0.5f);


        matTiling = Vector2.Lerp(mat1TileMin, mat1TileMax, currentValue);
        // A second wave widens horizontal tiling by up to multiplier2, so with the default of 2 it
        // adds 0 to 2.
        matTiling.x += currentValue2 * multiplier2;
        mat.SetTextureScale("_MainTex", matTiling);
        matOffset = Vector2.Lerp(mat1OffsetMin, mat1OffsetMax, currentValue);
        matTiling.x += currentTime * multiplier2;
        mat.SetTextureOffset("_MainTex", matOffset);


        matTiling = Vector2.Lerp(mat2TileMin, mat2TileMax, currentValue);
        mat2.SetTextureScale("_MainTex", matTiling);
        matOffset = Vector2.Lerp(mat2OffsetMin, mat2OffsetMax, currentValue);
        mat2.SetTextureOffset("_MainTex", matOffset);
    }
}
