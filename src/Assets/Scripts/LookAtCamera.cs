/*
 * Holds this object at the fixed world Euler angles in rot each frame; an unset m_Camera defaults
 * to Camera.current.
 */
using UnityEngine;

public class LookAtCamera : MonoBehaviour
{
    public Camera m_Camera;

    public Vector3 rot;

    private void Start()
    {
        if (m_Camera == null)
        {
            m_Camera = Camera.current;
        }
    }

    private void Update()
    {
        base.transform.eulerAngles = rot;
    }
}
