using UnityEngine;

public class SleepAllTheThings : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        // Every rigidbody found here is put to sleep in Awake, so it stays at rest until something
        // wakes it.
        var rbs = GetComponentsInChildren<Rigidbody>();
        int i = rbs.Length;
        while (--i >= 0)
        {
            rbs[i].Sleep();
        }
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
