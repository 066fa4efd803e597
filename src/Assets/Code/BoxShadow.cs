/*
 * Each LateUpdate, sizes and places this object as a flat shadow under bod. It takes the combined
 * bounds of bod's non-trigger colliders and scales itself by their X and Z extents times
 * scaleMultiplier. It sits at the bounds centre, 0.1 above the table Y read once in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BoxShadow : MonoBehaviour {

    private Collider[] myColliders;
    private Vector3 scale, position;
    Bounds myBounds;
    public GameObject bod;
    public float scaleMultiplier=2;

	// Use this for initialization
	void Start () {
        scale = Vector3.one;
        myColliders = bod.gameObject.GetComponentsInChildren<Collider>();
        myBounds = new Bounds(bod.transform.position, Vector3.zero);
        position = Vector3.zero;
        position.y = TableManager.instance.GetTableY() + 0.1f;
    }
	
	// Update is called once per frame
	void LateUpdate () {
        // Seeding the box with the first collider's position keeps that point inside it; bod needs
        // at least one collider.
        myBounds.SetMinMax(myColliders[0].transform.position, myColliders[0].transform.position);
        foreach (Collider collider in myColliders)
        {
            if (collider.isTrigger == false)
                myBounds.Encapsulate(collider.bounds);
        }

        // Once the centre falls more than 1 below the table, the shadow deactivates itself. With
        // LateUpdate stopped, it stays off.
        if (myBounds.center.y < TableManager.instance.GetTableY() - 1)
        {
            gameObject.SetActive(false);
            return;
        }

        // Example: extents (1, 2, 0.5) with multiplier 2 give scale (2, 1, 1). Local Y carries the
        // Z extent, and scale.z stays 1.
        scale.x = myBounds.extents.x * scaleMultiplier;
        scale.y = myBounds.extents.z * scaleMultiplier;

        transform.localScale = scale;

        position.x = myBounds.center.x;
        position.z = myBounds.center.z;
        transform.position = position;
    }
}
