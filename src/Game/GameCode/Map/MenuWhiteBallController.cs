using UnityEngine;
using UnityEngine.UI;

public class MenuWhiteBallController : MonoBehaviour
{
    Animator anim;
    // Use this for initialization
    void Start()
    {
        anim = GetComponent<Animator>();
        anim.SetFloat("Speed", 7);

    }

    // Update is called once per frame
    void Update()
    {

    }
}
