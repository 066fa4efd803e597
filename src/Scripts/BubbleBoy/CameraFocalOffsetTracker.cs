using UnityEngine;
public class CameraFocalOffsetTracker : MonoBehaviour
{
    public Transform trackThisTransform;
    public Vector3 offset;
    public float MinZ = -30;
    // Use this for initialization
    void Start()
    {
        CameraManager.instance.AddFocusItem(this.gameObject, 0);
    }
    Vector3 tv;
    // Update is called once per frame
    void Update()
    {
        tv = (trackThisTransform.position + offset);
        tv.z = Mathf.Max(MinZ, tv.z);
        transform.position = tv;
    }
}
