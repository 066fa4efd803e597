/*
 * Models a candle light as life from 0 to 1 that drains lifeDrain per second, with lit meaning
 * life above zero. Each frame Update turns life into a target radius between lowPowerRadius and
 * fullPowerRadius, adds a sine flicker, and eases radius toward it. The radius setter sizes and
 * shows or hides the light sprite. The light is snapped to table height each frame. IsWithinFlame
 * lets other code test a point against the current radius.
 */
using UnityEngine;
using Rugs;

public class CandleFlameController : MonoBehaviour {

    public float litFromDistance = 6.0f;
    public float life = 0.0f;
    public float lifeDrain = 0.0f;

    /// <summary>
    /// Setting true refills life to 1 and starts the particles; setting false empties it and stops
    /// them.
    /// </summary>
    public bool lit 
    {
        get { return life > 0; }
        set
        {
            if(value == true)
            {
                life = 1.0f;

                if(particleSystem != null)
                {
                    particleSystem.Play();
                }
            }
            else
            {
                if(particleSystem != null)
                {
                    particleSystem.Stop();
                }

                life = 0.0f;
            }
        } 
    }
    private Animator anim;

    public bool autoLightFromFlames = false;

    public float fullPowerRadius;
    public float lowPowerRadius;

    [SerializeField]
    private float _radius = 10.0f;
    public float radius
    {
        get { return _radius; }
        // Clamps at 0 and hides the sprite at 0.2 or below. It scales the sprite so its width
        // equals the diameter: a sprite 2 units wide at radius 10 gets scale 10.
        set
        {
            _radius = value;
            if ( _radius <= 0 )
            {
                _radius = 0;
            }
            lightSR.enabled = _radius > 0.2f;
            lightSR.transform.localScale = Vector3.one * ( _radius / lightSR.sprite.bounds.size.x ) * 2;
        }
    }
    bool _lit;
    internal SpriteRenderer lightSR
    {
        get
        {
            if (_lightSR == null)
            {
                _lightSR = GetComponent<SpriteRenderer>();
            }
            return _lightSR;
        }
    }
    [SerializeField]
    private SpriteRenderer _lightSR;
    float targetRadius = 0;
    public bool putOutIfBelowLevel = true;

    private void OnValidate()
    {
        // Runs the setter when values change in the editor, so the sprite size follows the
        // serialized radius.
        radius = _radius;
    }

    void Start ()
    {
        anim = GetComponent<Animator>();

        // A life set above zero in the Inspector is reset to full at Start.
        if (lit == true)
        {
            targetRadius = radius;
            life = 1.0f;
        }
        else if(particleSystem != null)
        {
            particleSystem.Stop();
        }

        anim = GetComponent<Animator>();
        if ( anim != null )
        {
            anim.SetFloat( "Life" , life );
        }

        if(addBodyToLightSystem != null)
        {
            LevelCandleController.instance.AddTransformToLightSystem(addBodyToLightSystem.transform);
        }
    }

    private Vector3 tv;

    public SpriteRenderer addBodyToLightSystem;

    public ParticleSystem particleSystem;
    // Update is called once per frame
    void Update ()
    {
        // Randomly rotate light transform
        tv = lightSR.transform.localEulerAngles;
        // A random y spin each frame makes the light sprite appear to shimmer.
        tv.y = UnityEngine.Random.Range( 0f, 360f );
        lightSR.transform.localEulerAngles = tv;

        // Flicker resize light
        float flicker = Mathf.Sin( Time.timeSinceLevelLoad * 10 ) * 0.2f;

        // drain life

        life -= Time.deltaTime * lifeDrain;
        if(life < 0)
        {
            life = 0;
        }
        
        // With low 2, full 10 and life 0.5, the target is 6 plus a flicker within ±0.2. At zero
        // life the flicker is dropped and the target is 0, so the light shrinks away.
        targetRadius = Mathf.Lerp(lowPowerRadius , fullPowerRadius, life) + flicker;
        if ( Mathf.Approximately( life , 0 ) )
        {
            targetRadius = 0;
        }
        // Moves radius about four times deltaTime of the gap per frame, easing rather than
        // jumping.
        radius       = Mathf.Lerp( _radius , targetRadius, Time.deltaTime * 4 );

        // Stay on board
        tv   = lightSR.transform.position;

        if ( ( gameObject.transform.position.y < -10.0f ) && putOutIfBelowLevel )
        {
            // Writes life directly, so the lit setter's particle stop does not run here.
            life = 0;
        }


        tv.y = TableManager.instance.GetTableY();

        lightSR.transform.position = tv;

        if ( anim != null )
        {
            anim.SetFloat( "Life" , life );
        }
    }
    public bool IsWithinFlame(Vector3 pos)
    {
        // Ignores lit and height: compares squared XZ distance with squared radius.
        return ( Rugs.RugsUtilities.Vector3XZSqrDistance( lightSR.transform.position, pos ) < radius * radius );
    }

    /// <summary>
    /// Returns false when unlit, otherwise uses full 3D distance with an optional buffer added to
    /// the radius. distance is set to the vector from pos to the light.
    /// </summary>
    public bool IsWithinFlame( Vector3 pos, ref Vector3 distance, float buffer = 0)
    {
        if(!lit)
        {
            return false;
        }

        distance = lightSR.transform.position - pos;

        return ( distance.sqrMagnitude < ( radius + buffer ) * ( radius + buffer ) );
    }
}
