using UnityEngine;

public class StayAtStartY : MonoBehaviour
{
    SpriteRenderer sr;
    float startY, maxLocalY;
    Vector3 tv, startLocal;

    // Start is called before the first frame update
    void Start()
    {
        sr = GetComponent<SpriteRenderer>();
        startY = transform.position.y;
        maxLocalY = transform.localPosition.y;

    }

    // LateUpdate is called once per frame
    void LateUpdate()
    {
        tv = transform.position;
        tv.y = startY;
        tv = transform.parent.InverseTransformPoint(tv);
        tv.x = 0;
        tv.z = 0;

        tv.y = Mathf.Min(maxLocalY, tv.y);

        transform.localPosition = tv;
    }
}
