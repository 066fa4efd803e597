/*
 * A ring the falling player passes through in the bonus round. When the ring ends up above the
 * player it counts as passed. If the player is horizontally within 4 units, it celebrates, plays
 * sound and particles, and records its bumper type with BonusRoundController. Its icon and colours
 * come from BonusRoundController's per-type tables. While the ring's set is the current row, a
 * ghost copy of the ring follows 5 units below the player and pulses in alpha as the player falls.
 */
using UnityEngine;

public class FlyRingController : MonoBehaviour {

    public GameObject player;

    public Sprite iconSprite;

    public Color color;

    public int ringSet;

    public int bumperIndex;

    public int statID;

    public BonusEdgeBumper.BonusBumperTypes bumperType;

  private SpriteRenderer sr;

  private bool passed;

  private Color hitColour;
  private Color missColour;
    private Color spriteColor;

  private AudioSource audioSource;

  private SpriteRenderer[] spriteRenderers;

  private ParticleSystem particles;

  /// <summary>
  /// -1 means not yet measured; the first Update in which this ring's set is current fills it from
  /// lastSetY and keeps that value afterwards.
  /// </summary>
  private float distanceToNextSet = -1f;

  public SpriteRenderer mainIconSpriteRenderer;
  public SpriteRenderer ghostIconSpriteRenderer;
  public SpriteRenderer mainRingSpriteRenderer;
  public SpriteRenderer ghostRingSpriteRenderer;

  private Vector3 tv;

  /// <summary>
  /// Static, so every ring shares it. Each ring's Start resets it to 0, and passing a ring stores
  /// that ring's height, which the next set uses as the top of its fade range.
  /// </summary>
  static float lastSetY = 0;

  void Start() {



    statID = 1;

    sr = GetComponent<SpriteRenderer>();

    audioSource = GetComponent<AudioSource>();

    passed = false;

     hitColour = Color.green;
     missColour = Color.red;
    this.missColour.a = 0.6f;
    this.hitColour.a = 0.6f;
    this.spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    this.particles = GetComponentInChildren<ParticleSystem>();

      lastSetY = 0;

      spriteColor = Color.white;

      SetRingFromType();

      distanceToNextSet = -1;

    }

    /// <summary>
    /// Casts bumperType to an index into BonusRoundController's sprite and colour arrays, so each
    /// enum value needs an entry there. The colour is edited in place: first opaque for the main
    /// ring, then half alpha for the ghost ring.
    /// </summary>
    public void SetRingFromType() {
        
       iconSprite = BonusRoundController.instance.bumperSpritesByState[(int)bumperType];
       
       var spriteToSet = iconSprite;

       ghostIconSpriteRenderer.sprite = spriteToSet;
       mainIconSpriteRenderer.sprite = spriteToSet;

        particles.GetComponent<Renderer>().material.SetTexture("_MainTex", iconSprite.texture);

        color = BonusRoundController.instance.bumperColorsByState[(int)bumperType];
        color.a = 1;

        mainRingSpriteRenderer.color = color;
        color.a = 0.5f;

        ghostRingSpriteRenderer.color = color;

    }

    // Update is called once per frame
    void Update() {

    if (!this.passed) {

      // A positive difference means the player has fallen below the ring. passed latches true, so
      // this branch runs once.
      if (this.transform.position.y - this.player.transform.position.y > 0f) {

        this.sr.sortingOrder = 2;

        this.passed = true;

        // Advancing the row hands the ghost guide to the rings of the next set.
        BonusRoundController.instance.currentRingRow = this.ringSet + 1;

                lastSetY = this.transform.position.y;

                // Only horizontal distance counts. 16 is a squared radius, so a hit means passing
                // within 4 units of the ring's centre.
                float dist = PridedexUtils.Vector3XZSqrDistance(this.transform.position, player.transform.position);

                if (dist<16) {

                    SkyDiveController.instance.TriggerCelebrate();
                    this.audioSource.Play();
                    this.particles.Play();

                    BonusRoundController.instance.SetBumperDataByGroup(bumperIndex, bumperType);

                    // Hides every child sprite except this object's own renderer.
                    for (int i = 0; i < this.spriteRenderers.Length; i++) {
                        if (this.spriteRenderers[i] != this.sr) {
                            this.spriteRenderers[i].enabled = false;
                        }
                    }

                    // Recolours from the type BonusEdgeBumper reports for bumperIndex, not from
                    // this ring's bumperType, so the ring shows the group state that was just set.
                    color = BonusRoundController.instance.bumperColorsByState[(int)BonusEdgeBumper.GetEdgeBumperTypeByIndex(bumperIndex) ];
                    color.a = 1;

                    mainRingSpriteRenderer.color = color;
                }
      }
      else {


              color = BonusRoundController.instance.bumperColorsByState[(int)BonusEdgeBumper.GetEdgeBumperTypeByIndex(bumperIndex)];
              color.a = 1;
                mainRingSpriteRenderer.color = color;


            if (BonusRoundController.instance.currentRingRow == ringSet) {
                    tv = transform.position;
                    // Places the ghost 5 units below the player's current height, so it slides
                    // down toward this ring as the player falls.
                    tv.y = BonusRoundController.instance.PlayerY-5f;
                    ghostRingSpriteRenderer.transform.position = tv;

                    float dif = ghostRingSpriteRenderer.transform.position.y - transform.position.y;

                    // lastSetY is higher than this ring, so this stores the positive drop between
                    // the previous set and this one.
                    if (distanceToNextSet==-1) {
                       distanceToNextSet = lastSetY - transform.position.y;
                    }

                    // Alpha is 0.25 - 0.25·cos(2π·t), where t = clamped dif / distanceToNextSet,
                    // so it ranges from 0 to 0.5. Example: if distanceToNextSet is 40 and dif is
                    // 20, then t = 0.5 and alpha = 0.5; at dif 0 or 40, alpha is 0.
                    color.a =  0.25f-Mathf.Cos(Mathf.Clamp(dif, 0, distanceToNextSet) / distanceToNextSet * Mathf.PI * 2)*0.25f;
                    ghostRingSpriteRenderer.color = color;

                            // The ghost icon is white at a fifth of the ring's alpha, so it stays
                            // fainter than the ring.
                            spriteColor.a = color.a * 0.2f;
                    ghostIconSpriteRenderer.color = spriteColor;

                }

      }


      }
  }
}
