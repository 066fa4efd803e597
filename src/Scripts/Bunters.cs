using UnityEngine;

/// <summary>
/// This script is designed to control a pair of lineRenderers that render as a line with a specified dip between the drawn points 
/// Use i.e. for bunting / awnings / anything
/// </summary>
[RequireComponent(typeof(RugsPoly))]
public class Bunters : MonoBehaviour
{
    private RugsPoly polyLine;
    public Transform AnchorA;
    public Transform AnchorB;

    private float DefaultWidth;
    private float DefaultLength;
    public float DefaultDip = 2f;
    public float MaxDip = 5f;
    public float MinDip = 1f;


    void Awake()
    {
        Init();
    }

    void Init()
    {
        polyLine = GetComponent<RugsPoly>();
        DefaultWidth = Vector3.Distance(polyLine.positions[0], polyLine.positions[2]) * 0.5f;
        DefaultLength = Mathf.Sqrt(Mathf.Pow(DefaultWidth, 2) + Mathf.Pow(DefaultDip, 2));
    }

    void OnValidate()
    {
        Init();

        if (polyLine.positions.Length != 3)
        {
            Debug.LogError("Bunting polyline must have 3 positions yo");
        }
        else
        {
            if (AnchorA != null && AnchorB != null)
            {
                UpdatePositions();
            }
        }
    }

    void Update()
    {
        UpdatePositions();
    }

    void UpdatePositions()
    {
        polyLine.positions[0] = AnchorA.position;
        polyLine.positions[2] = AnchorB.position;

        // this is the 0.5 way between the outer anchors
        Vector3 newPos = (AnchorA.position + AnchorB.position) * 0.5f;

        // this is how far the new pos needs to be dropped in y to ensure the radius is the same as the original
        float curWidth = Vector3.Distance(AnchorA.position, AnchorB.position) * 0.5f;

        // cant exceed length (i.e. anchors are further appart than default sag allows)
        curWidth = Mathf.Clamp(curWidth, 0, DefaultLength);

        float yDrop = Mathf.Sqrt(Mathf.Pow(DefaultLength, 2) - Mathf.Pow(curWidth, 2));

        yDrop = Mathf.Clamp(yDrop, MinDip, MaxDip);

        newPos.y -= yDrop;

        if (Vector3.Distance(polyLine.positions[1], newPos) > 0.01)
        {
            polyLine.positions[1] = newPos;
            polyLine.NotifyChanged();
        }
    }
}
