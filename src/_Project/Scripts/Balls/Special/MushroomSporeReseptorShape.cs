/*
 * A receptor slot for one spore type, registered in the static shapes list for its lifetime.
 * Setting used to true makes its reseptor count down.
 */
using System.Collections.Generic;
using UnityEngine;

public class MushroomSporeReseptorShape : MonoBehaviour {

    public static List<MushroomSporeReseptorShape> shapes = null;
    private bool _used;
    public MushroomSpore.SporeType type;
    public bool used
    {
        get
        {
            return _used;
        }
        // Only a true assignment notifies the reseptor, so the false set in Start does not use up
        // a shape. Each true assignment counts again, even if the shape was already used.
        set
        {
            _used = value;
            if (_used)
            {
                reseptor.NotifyShapeUsed();
            }
        }
    }
    public SpriteRenderer sr;
    public MushroomSporeReseptor reseptor;

    void Awake()
    {
        _used = false;
        sr = GetComponent<SpriteRenderer>();
        if (shapes == null)
        {
            shapes = new List<MushroomSporeReseptorShape>();
        }
        shapes.Add(this);
    }

    void OnDestroy()
    {
        shapes.Remove(this);
    }

    // Use this for initialization
    void Start ()
    {
        used = false;
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}
}
