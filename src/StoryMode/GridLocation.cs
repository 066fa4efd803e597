/*
 * Base for markers placed on a square grid whose cell size each subclass supplies. Position snaps
 * the transform down to the cell corner on the ground plane, and CentrePosition gives the middle
 * of that cell. The editor gizmo shades a Width by Height block of cells, magenta for BallLocation
 * and cyan otherwise.
 */
using UnityEngine;

namespace EndlessMode
{
    public abstract class GridLocation : MonoBehaviour
    {
        public int Width = 1;
        public int Height = 1;

        protected abstract float GridSize
        {
            get;
        }

        public Vector3 Position
        {
            get
            {
                // Example with a 16-unit grid: (37, 5, -3) floors to cell (2, -1), giving (32, 0,
                // -16); CentrePosition is then (40, 0, -8).
                Vector3 pos = transform.position / GridSize;
                pos.x = Mathf.Floor(pos.x);
                pos.z = Mathf.Floor(pos.z);
                pos.y = 0;
                pos *= GridSize;
                return pos;
            }
        }

        public Vector3 CentrePosition
        {
            get
            {
                return Position + new Vector3(GridSize * 0.5f, 0, GridSize * 0.5f);
            }
        }

        void OnDrawGizmos()
        {
            Vector3 pos = Position;
            Vector3 size = new Vector3(GridSize, 0.2f, GridSize);

            Color colour = Color.cyan;
            if (this is BallLocation)
            {
                colour = Color.magenta;
            }
			colour.a = 0.5f;

            Gizmos.color = colour;

            float indent = 0.05f;
            for (int x = 0; x < Width; x++)
            {
                for (int z = 0; z < Height; z++)
                {
                    Gizmos.DrawCube(pos + Vector3.forward * (z + indent + 0.5f) * GridSize + Vector3.right * (x + indent + 0.5f) * GridSize, size * (1 - indent * 2));
                }
            }
        }
    }
}
