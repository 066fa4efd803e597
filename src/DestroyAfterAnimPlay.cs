using UnityEngine;


public class DestroyAfterAnimPlay : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Lifetime is the length in seconds of the base layer's state that is current at Start.
        Destroy(gameObject, GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).length);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
   
}
