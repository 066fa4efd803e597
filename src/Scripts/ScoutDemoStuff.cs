using UnityEngine;

public class ScoutDemoStuff : MonoBehaviour
{
    public GameObject[] deactivateThese;
    public int demoBallCount = 4;

    void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
