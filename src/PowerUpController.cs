/*
 * Runs an animated pickup on the pool table that bobs and flips through sprite frames and gives
 * its effect to the player who collects it. AddNewPowerUp turns Random into a concrete type,
 * places a prefab copy at a random point on the table and sets its type. Start then reads that
 * type to pick the tint and sprite row. The first Awake loads a sprite table and sound that all
 * instances share. FixedUpdate shrinks the pickup while any player is aiming or their ball person
 * is not standing. OnTriggerEnter plays the effects, removes the visuals and calls ApplyPowerUp,
 * and once the particles end FixedUpdate destroys the object.
 */
using System;
using UnityEngine;

public class PowerUpController : MonoBehaviour
{
    /// <summary>
    /// Background tint per type, indexed by (int)powerUpType. Its four entries cover JumpSmash
    /// through Boost, and AddNewPowerUp never leaves a type set to Random, so pickups it spawns
    /// stay in range.
    /// </summary>
    private Color[] colours = new Color[]
    {
        new Color(0.34117648f, 0.26666668f, 0.52156866f, 1f),
        new Color(0.8980392f, 0.20392157f, 0.19215687f, 1f),
        new Color(0.09803922f, 0.40784314f, 0.21568628f, 1f),
        new Color(0.1764706f, 0.4392157f, 0.52156866f, 1f)
    };

    private Color hiddenColour, hiddenColourFG, visibleColour, visibleColourFG;
    private float upSpeed = 10f;
    public PowerUpTypes powerUpType;
    /// <summary>
    /// Scratch vectors reused every step: scale holds the lerped size, rotation the shadow angle,
    /// position the bob offset.
    /// </summary>
    private Vector3 scale = new Vector3();
    private Vector3 rotation = new Vector3();
    private Vector3 position = new Vector3();

    /// <summary>
    /// This is the last frame index, not the frame count. Frames run 0 to 7, one for each of the
    /// eight sprites in a row.
    /// </summary>
    private int framesTotal = 7;
    /// <summary>
    /// One fifteenth of a second per frame.
    /// </summary>
    private float frameTime = 0.06666666666666667f;
    private static GameObject PowerUpPrefabs;

    /// <summary>
    /// Row 0 is the back layer shared by every type. The front layer comes from row
    /// (int)powerUpType + 1, so Boom (1) reads row 2. Columns are animation frames.
    /// </summary>
    private static Sprite[,] PowerUpSprites;
    private GameObject shadowObj;

    /// <summary>
    /// Set in Start and never cleared here. After a pickup, it is the null fgObj that sends
    /// FixedUpdate to the wait-and-destroy branch.
    /// </summary>
    private bool playing = false;

    private int currentFrame = 0;
    private float currentFrameTime = 0;
    private float timeAlive = 0;
    private GameObject bgObj;
    private GameObject fgObj;
    private ParticleSystem particleObject;
    private ParticleSystem particleObject2;
    private SpriteRenderer bgSprite;
    private SpriteRenderer fgSprite;
    private bool hidden;

    /// <summary>
    /// Incremented in Start and decremented in OnDestroy.
    /// </summary>
    public static int PowerUpCount = 0;

    public enum PowerUpTypes
    {
        JumpSmash, Boom, Chalk, Boost, Random,
    }

    private static AudioClip soundPowerUp;

    // Use this for initialization
    private void Awake()
    {
        // The static null check means only the first instance loads the sprites and sound; later
        // instances reuse them.
        if (PowerUpSprites == null)
        {
            PowerUpSprites = new Sprite[,]{
                { // Externel
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_back_0008")
                }, // internal
                                {
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_stomp_0008")
                                },{
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_bomb_0008")
                                },{
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0008")
                                },
                                {// Random 50/50
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_speed_0008")
                                },
                                {
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0001"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0002"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0003"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0004"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0005"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0006"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0007"),
                                    Resources.Load<Sprite>("_Images/Powerups/powerup_blank_0008")
                                }
            };
            soundPowerUp = Resources.Load<AudioClip>("_Audio/_SFX/PowerUp");
        }
    }

    private void Start()
    {
        PowerUpCount++;

        playing = true;
        timeAlive = 0;
        bgObj = transform.Find("powerup_back").gameObject;
        fgObj = transform.Find("powerup_fg").gameObject;
        shadowObj = transform.Find("Shadow").gameObject;

        particleObject = transform.Find("Particle System").gameObject.GetComponent<ParticleSystem>();
        particleObject2 = transform.Find("Particle System2").gameObject.GetComponent<ParticleSystem>();

        // Starts at zero scale so FixedUpdate's lerp grows it into view.
        transform.localScale = Vector3.zero;

        bgSprite = bgObj.GetComponent<SpriteRenderer>();
        fgSprite = fgObj.GetComponent<SpriteRenderer>();

        hiddenColour = colours[(int)powerUpType];
        visibleColour = colours[(int)powerUpType];
        hiddenColourFG = Color.white;
        visibleColourFG = Color.white;
        hiddenColourFG.a = hiddenColour.a = 0.4f;

        bgSprite.color = visibleColour;

        // Particles take the type's tint. Emission stays off until OnTriggerEnter turns it on.
        particleObject.startColor = bgSprite.color;
        particleObject.enableEmission = particleObject2.enableEmission = false;

        rotation = Vector3.zero;
        // Tilting x by 90 lays the shadow flat; setFrame then turns it about y.
        rotation.x = 90;
        position = Vector3.zero;
        // currentFrame is already 0, so this only resets the frame timer; sprites are first
        // assigned when the animation reaches frame 1.
        setFrame(0);

        hidden = false;
    }

    private void nextFrame()
    {
        // After frame 7 the animation wraps to 0 and holds there. The timer is set to -6 ×
        // frameTime (about -0.4 s), so frame 0 shows for about 0.47 s instead of 0.067 s.
        if (currentFrame >= framesTotal)
        {
            setFrame(0);
            // This must come after setFrame, which zeroes the timer.
            currentFrameTime = -frameTime * 6;
        }
        else
        {
            setFrame(currentFrame + 1);
        }
    }

    private void setFrame(int frame)
    {
        currentFrameTime = 0;

        // Sprites and shadow update only when the frame actually changes.
        if (frame != currentFrame && PowerUpSprites != null)
        {
            currentFrame = frame;

            fgSprite.sprite = PowerUpSprites[(int)powerUpType + 1, currentFrame];
            bgSprite.sprite = PowerUpSprites[0, currentFrame];

            // Integer arithmetic: frame 3 gives 540/7 = 77 degrees and frame 7 gives 180, so the
            // shadow makes a half turn per cycle.
            rotation.y = currentFrame * 180 / framesTotal;
            shadowObj.transform.eulerAngles = rotation;
        }
    }

    private void FlipIn()
    {
    }

    private void FixedUpdate()
    {
        if (playing && fgObj != null)
        {
            // Hidden while P1 is aiming or its ball person is down, or while P2 exists, is active
            // and is in the same state.
            bool hidden_now =
                (WhiteBallController.P1 != null && (WhiteBallController.P1.aiming || !WhiteBallController.P1.ballPerson.isStanding()))
                    || (WhiteBallController.P2 != null && WhiteBallController.P2.isActiveAndEnabled && (WhiteBallController.P2.aiming || !WhiteBallController.P2.ballPerson.isStanding()));

            if (hidden != hidden_now)
            {
                hidden = !hidden;
            }
            // The bob moves y between 0 and 2 local units, with a period of 2π/3, about 2.1 s.
            position.y = 1 - Mathf.Sin(Time.time * 3) * 1;

            bgObj.transform.localPosition = fgObj.transform.localPosition = position;

            if (hidden)
            {
                // Each fixed step covers 10% of the remaining distance. Growing from 0, the scale
                // goes 0.1, 0.19, 0.271, so showing and hiding ease in and out.
                scale = Vector3.Lerp(transform.localScale, Vector3.zero, 0.1f);
            }
            else

            {
                scale = Vector3.Lerp(transform.localScale, Vector3.one, 0.1f);
            }

            transform.localScale = scale;

            // The frame timer advances by the physics step, and at most one frame can pass per
            // step.
            currentFrameTime += Time.deltaTime;

            if (currentFrameTime >= frameTime)
            {
                nextFrame();
            }
        }
        else if (!particleObject.IsAlive())
        {
            // Reached once a pickup has cleared fgObj. The object waits until the first particle
            // system stops, then destroys itself.
            GameObject.Destroy(gameObject);
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        // If ball hits person
        BallPerson person = other.gameObject.GetComponentInParent<BallPerson>();
        // Only a ball person tagged Player counts, and only while not standing, which is also when
        // the pickup is shrinking toward hidden.
        bool personHitPlayer = person != null && person.gameObject.CompareTag("Player");

        // The fgObj check blocks a second pickup while the particles are still playing.
        if (personHitPlayer && !person.isStanding() && fgObj != null)
        {
            GetComponent<AudioSource>().PlayOneShot(soundPowerUp);
            var emission = particleObject.emission;
            emission.enabled = true;
            // Clear then Play restarts each burst from the beginning.
            particleObject.Clear();
            particleObject.Play();

            emission = particleObject2.emission;
            emission.enabled = true;
            particleObject2.Clear();
            particleObject2.Play();
            Destroy(fgObj);
            Destroy(bgObj);
            Destroy(shadowObj);
            // Destroy takes effect later, so clearing these fields is what immediately stops
            // FixedUpdate and further triggers from using the visuals.
            fgObj = null;
            bgObj = null;
            shadowObj = null;

            //give powerUp to player
            WhiteBallController player = person.GetComponent<WhiteBallController>();

            // ApplyPowerUp receives the already resolved type, never Random when the pickup came
            // from AddNewPowerUp.
            player.ApplyPowerUp(powerUpType);

            // Resets to full scale so the particle systems, which sit under this transform, play
            // at full size rather than at the partly shrunk scale.
            scale.x = scale.y = scale.z = 1;
            transform.localScale = scale;
        }
    }

    private void OnDestroy()
    {
        PowerUpCount--;
    }

    public static void AddNewPowerUp(PowerUpTypes type)
    {
        // Random resolves about 50/50 to JumpSmash (value above 0.5) or Boost, so it never yields
        // Boom or Chalk.
        if (type == PowerUpTypes.Random)
        {
            if (UnityEngine.Random.value > 0.5f)
            {
                type = PowerUpTypes.JumpSmash;
            }
            else
            {
                type = PowerUpTypes.Boost;
            }
        }

        Vector3 positionRandom = TableManager.instance.GetRandomPointOnTable(0.1f);

        // The height is replaced with the table surface at that point plus 0.1.
        positionRandom.y = TableManager.instance.GetTableYAtXZ(positionRandom.x, positionRandom.z) + 0.1f;
        if (PowerUpPrefabs == null)
        {
            // Loaded on the first spawn and cached for later ones.
            PowerUpPrefabs = (GameObject)Resources.Load("_Prefabs/PowerUp", typeof(GameObject));
        }
        GameObject newObject = (GameObject)Instantiate(PowerUpPrefabs, positionRandom, Quaternion.identity);
        PowerUpController newCoin = newObject.GetComponent<PowerUpController>();
        // Awake runs during Instantiate but Start runs later, so the type set here is the one
        // Start uses for the tint and sprite row.
        newCoin.powerUpType = type;
    }
}
