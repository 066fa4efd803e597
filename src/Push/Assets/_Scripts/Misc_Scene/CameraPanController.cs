using UnityEngine;

// a mini map scene's camera: pans and zooms back to where it was placed
public class CameraPanController : MonoBehaviour {

    public Vector3 extraOffset = Vector3.zero;
    public float initialZoom = 1f;

    private Vector3 restPosition;
    private Vector3 focus;
    private Vector3 currentOffset;
    private float currentZoom;

    void Start() {
        restPosition = transform.position;

        // the point of the floor (y = 0) at the middle of the view: zooming moves towards it
        Vector3 forward = transform.forward;
        focus = restPosition;
        if (forward.y < -0.0001f) {
            focus += forward * (-restPosition.y / forward.y);
        }

        currentOffset = extraOffset;
        currentZoom = initialZoom;
        Place();
    }

    void LateUpdate() {
        float t = Mathf.Clamp01(1.5f * Time.deltaTime);
        currentOffset = Vector3.Lerp(currentOffset, Vector3.zero, t);
        currentZoom = Mathf.Lerp(currentZoom, 1f, t);
        Place();
    }

    private void Place() {
        transform.position = focus + (restPosition - focus) * currentZoom + currentOffset;
    }

} //CameraPanController
