/*
 * Marks a spot on the 16-unit grid where a prop may be placed; Prop uses the same cell size for
 * its footprint.
 */
using UnityEngine;

namespace EndlessMode
{
    public class PropLocation : GridLocation
    {
        public float ChanceOfSpawning = 0.5f;
        public string DebugPropName;
        public const int GridSizeConst = 16;

        protected override float GridSize
        {
            get
            {
                return GridSizeConst;
            }
        }
    }
}
