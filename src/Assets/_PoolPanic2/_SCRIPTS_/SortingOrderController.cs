/*
 * Sets each listed mesh renderer's sorting order to its index plus startValue (the default 2 gives
 * 2, 3, 4...), and applies any non-empty layer name. This runs at Start and whenever inspector
 * values change.
 */
using UnityEngine;

public class SortingOrderController : MonoBehaviour
{
    public MeshRenderer[] meshRenderers;
    public string sortingLayerName;
    public int startValue = 2;


    void Start()
    {
        SetSortOrder();
    }

    void OnValidate()
    {
        SetSortOrder();
    }



    void SetSortOrder()
    {
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            meshRenderers[i].sortingOrder = i+startValue;

            if(sortingLayerName != null && sortingLayerName.Length > 0)
                meshRenderers[i].sortingLayerName = sortingLayerName;

        }
    }
}
