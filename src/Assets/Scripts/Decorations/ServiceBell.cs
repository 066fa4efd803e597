/*
 * Plays a "Ding" animation and bell sound on request; WasDung separately reports the ring to the
 * linked food stand through BellWasDinged.
 */
using UnityEngine;

public class ServiceBell : MonoBehaviour
{
    private Animator animator;
    public FoodStandController FoodStand;
    private AudioSource audioSource;


    // Start is called before the first frame update
    void Awake()
    {
        // Both components are looked up once here, so Ding must not be called before Awake has
        // run.
        animator = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
    }


    public void Ding()
    {
        animator.Play("Ding");
        Rugs.SFXController.Play("FOOD_STAND_BELL_DING", audioSource);
    }

    public void WasDung()
    {
        FoodStand.BellWasDinged();
    }

}
