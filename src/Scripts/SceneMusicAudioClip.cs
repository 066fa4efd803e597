using UnityEngine;

public class SceneMusicAudioClip : MonoBehaviour
{
    public AudioClip music;
    public static SceneMusicAudioClip Instance;

    public virtual void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
