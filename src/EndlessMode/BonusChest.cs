/*
 * A chest that appears with smoke and a camera focus, opens once when a rolling ball that has a
 * white-ball controller hits it, and scatters randomly chosen bonus items. Appear shows it and
 * asks the camera to focus on it. The first qualifying collision plays the Open animation and
 * releases the camera focus. SpawnItem starts a coroutine that launches ItemCount items, 0.2
 * seconds apart, from just above the chest.
 */
using System.Collections;
using UnityEngine;
using Random = System.Random;
namespace EndlessMode
{
    [RequireComponent(typeof(Animator))]
    public class BonusChest : MonoBehaviour
    {
        Animator animator;

        public int ItemCount = 4;
        public BonusItem[] bonusItems;
        public Random RNG = new Random();
        public float SpawnVelocity = 30f;

        /// <summary>
        /// Set on the first qualifying hit, so later collisions neither replay the animation nor
        /// touch the camera again.
        /// </summary>
        bool opened;

        void Awake()
        {
            animator = GetComponent<Animator>();
        }

        public void Appear()
        {
            gameObject.SetActive(true);
            smoke.Play();
            CameraManager.instance.AddFocusItem (this.gameObject, 0);
        }

        void OnCollisionEnter(Collision collision)
        {
            var ball = collision.GetBallPersonFromCollision();
            if (ball != null && ball.whiteBallController != null && !ball.isStanding() && !opened)
            {
                opened = true;
                animator.Play("Open");
                CameraManager.instance.RemoveFocusItem(gameObject, true);
            }
        }

        void SpawnItem()
        {
            StartCoroutine(SpawnItems());
        }

        IEnumerator SpawnItems()
        {
            for (var i = 0; i < ItemCount; i++)
            {
                // Random.Next excludes its upper bound, so any index of bonusItems can be picked;
                // bonusItems must hold at least one prefab.
                var item = Instantiate(bonusItems[RNG.Next(0, bonusItems.Length)]);
                item.gameObject.SetActive(true);
                item.transform.position = this.transform.position + Vector3.up*1f;
                // Each item flies back and up with a random sideways part between -0.5 and 0.5,
                // all scaled by SpawnVelocity; e.g. a draw of 0.9 gives (0.4, 1, -1) times 30, or
                // (12, 30, -30).
                item.Body.velocity = (Vector3.back + Vector3.up + Vector3.right*((float) RNG.NextDouble() - 0.5f))*SpawnVelocity;
                yield return new WaitForSeconds(0.2f);
            }
        }
        public ParticleSystem smoke;
    }
}
