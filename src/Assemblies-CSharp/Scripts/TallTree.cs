/*
 * Draws a swaying trunk with a LineRenderer in local space. Each frame, the top point is shifted
 * by sway scaled by a sine of the accumulated sway time, and sectionCount+1 vertices are sampled
 * from base through knee to top.
 */
using UnityEngine;

public class TallTree : MonoBehaviour
{
    public LineRenderer lineRenderer;
    public Vector3 basePosition;
    public Vector3 kneePosition;
    public Vector3 topPosition;
    public int sectionCount;
    public Vector3 sway;
    float swayTime = 0;
    public Vector3 currentSway;
    public float swaySpeed = 1;

    // Start is called before the first frame update
    void Start()
    {
        lineRenderer = GetComponent<LineRenderer>();
        lineRenderer.SetVertexCount(sectionCount + 1);
        lineRenderer.useWorldSpace = false;
        basePosition = Vector3.zero;
        swayTime = 0;
    }

    // Update is called once per frame
    void Update()
    {
        float posX = 0;
        float interStep = 1.0f / sectionCount;
        int count = 0;

        Vector3 modifiedKneePos = kneePosition;
        swayTime += Time.deltaTime * swaySpeed;
        // Adding the x position offsets the phase, so trees at different x positions sway out of
        // step.
        float staticSway = Mathf.Sin(swayTime + transform.position.x);
        currentSway = sway * staticSway;

        while (count <= sectionCount)
        {
            // The nested Lerps evaluate a quadratic Bézier. With sectionCount 4, posX takes the
            // values 0, 0.25, 0.5, 0.75 and 1.
            lineRenderer.SetPosition(count, Vector3.Lerp(Vector3.Lerp(basePosition, modifiedKneePos, posX), Vector3.Lerp(modifiedKneePos, topPosition + currentSway, posX), posX));
            count++;
            posX = count * interStep;
        }
    }
}
