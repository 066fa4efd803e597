using UnityEngine;

public class EndlessBonusRoundPocket : MonoBehaviour {

    private ParticleSystem ps;
    internal TablePoly.TableHole myPocket;
    public int timeBonus = 10;

    // Use this for initialization
    void Start () {
        ps = GetComponentInChildren<ParticleSystem>();
    }

    public void Play()
    {
        ps.Play();
    }

    // Update is called once per frame
    void Update () {
	
	}
}
