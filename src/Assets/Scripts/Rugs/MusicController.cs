/*
 * Stores a mute flag behind a property whose setter just assigns it; the other methods have empty
 * bodies.
 */
using UnityEngine;

namespace Rugs
{
    public class MusicControllerz
    {
        internal bool _mute;
        public bool mute
        {
            get { return _mute; }
            set
            {
                _mute = value;
            }
        }

        void Awake()
        {
        }

        // Use this for initialization
        void Start()
        {

        }

        void OnLevelWasLoaded(int level)
        {
        }
    }
}
