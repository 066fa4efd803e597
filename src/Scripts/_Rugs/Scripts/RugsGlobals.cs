/*
 * Process-wide singleton holding a MonoBehaviour that lets code outside components start
 * coroutines, plus a shared AudioSource. RugsRoot assigns itself as the root in Awake. If no root
 * is set when one is needed, a fallback GameObject carrying a DontDestroy component is made on
 * demand. ClearAllRootCoroutines stops everything on the root without creating one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rugs
{
    public class RugsGlobals
    {
        public MonoBehaviour rootMonoBehaviour
        {
            get
            {
                // Unity's == treats a destroyed object as null, so a destroyed root is also
                // replaced here.
                if (_rootMonoBehaviour == null)
                {
                    GameObject gameObject = new GameObject("RaceRootFix");
                    // Instantiate clones the new object, so two GameObjects are created, and only
                    // the clone gets the component.
                    GameObject raceRootFix = UnityEngine.Object.Instantiate(gameObject);

                    DontDestroy dontDestroy = raceRootFix.AddComponent<DontDestroy>();

                    this._rootMonoBehaviour = dontDestroy;
                }
                return this._rootMonoBehaviour;
            }
            set
            {
                this._rootMonoBehaviour = value;
            }
        }
        private static RugsGlobals instance = null;

        public static RugsGlobals Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RugsGlobals();
                }
                return instance;
            }
        }

        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            return Instance.rootMonoBehaviour.StartCoroutine(routine);
        }

        public static void ClearAllRootCoroutines()
        {
            // Reads the fields directly so that calling this never creates an instance or a root.
            if (instance != null && instance._rootMonoBehaviour != null)
            {
                instance._rootMonoBehaviour.StopAllCoroutines();
            }
        }

        private AudioSource _audioSource;
        private MonoBehaviour _rootMonoBehaviour;
        internal AudioSource audioSource { get => _audioSource; set => _audioSource = value; }
    }
}
