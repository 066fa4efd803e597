using UnityEngine;


public class RollerCoasterTrackManager : MonoBehaviour
{
    public RugsPolyLineRail[] rails;

    public static RollerCoasterTrackManager instance = null;

    // Use this for initialization
    void Awake()
    {
        for (int i = 0; i < rails.Length; i++)
        {
            rails[i].updateSmoothedLengthValue = true;
        }
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
