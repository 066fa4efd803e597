/*
 * Empty virtual hooks that a game subclasses; RugsRoot forwards Unity's Awake (through Init),
 * Start, per-frame updates, scene loads and application quit to them.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rugs
{
    public class RugsGame
    {
        public RugsGame()
        {
        }

        public virtual void Awake()
        {
        }

        public virtual void Update()
        {
        }

        public virtual void FixedUpdate()
        {
        }

        public virtual void LateUpdate()
        {
        }

        public virtual void Start()
        {
        }

        public virtual void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void Quit()
        {
        }
    }
}
