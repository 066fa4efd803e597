/*
 * Describes a placeable endless-mode prop that fills a Width by Height block of 16-unit cells. Its
 * editor menu commands gather the child balls and measure the combined bounds of renderers, lines,
 * solid colliders and sprites. They then shift the children so those bounds sit centred on the
 * footprint, raised by the lowest y of the bounds. Resize first sets the footprint from the
 * measured size.
 */
using System;
using UnityEngine;

namespace EndlessMode
{
	[SelectionBase]
	public class Prop : MonoBehaviour
	{
		public string Type;
		public BallPerson[] Balls;

		public Bounds Bounds;
		private bool BoundsInited;

		public int Width = 1;
		public int Height = 1;

		[ContextMenu("Grab Balls")]
		public void GrabBalls()
		{
			Balls = GetComponentsInChildren<BallPerson>();
		}

		[ContextMenu("Re-centre")]
		public void ReCentre()
		{
			// Resetting this flag makes the first non-empty bounds seed the measurement instead of
			// growing the previous result.
			BoundsInited = false;
			MeshRenderer[] renderers = GetComponentsInChildren<MeshRenderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				MeshRenderer renderer = renderers[i];
				EncapsulateBounds(renderer.bounds);
			}

			LineRenderer[] lines = GetComponentsInChildren<LineRenderer>();
			for (int i = 0; i < lines.Length; i++)
			{
				LineRenderer line = lines[i];
				EncapsulateBounds(line.bounds);
			}

			Collider[] colliders = GetComponentsInChildren<Collider>();
			for (int i = 0; i < colliders.Length; i++)
			{
				Collider collider = colliders[i];
				if (collider.isTrigger == false)
				{
					EncapsulateBounds(collider.bounds);
				}
			}

			SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
			for (int i = 0; i < sprites.Length; i++)
			{
				SpriteRenderer sprite = sprites[i];
				EncapsulateBounds(sprite.bounds);
			}

			// Example: Width 2 and Height 1 give a target of (16, 0, 8), the footprint centre
			// relative to the prop's origin.
			Vector3 target = new Vector3(Width * 16, 0, Height * 16) * 0.5f;
			Vector3 offset = target - (Bounds.center - transform.position);
			offset.y = -Bounds.min.y;

			foreach (Transform child in transform)
			{
				child.transform.localPosition += offset;
			}

			// Keeps the stored bounds relative to the transform; the selected gizmo adds the
			// position back.
			Bounds.center += offset - transform.position;
		}

		[ContextMenu("Resize")]
		public void Resize()
		{
			if (BoundsInited == false)
			{
				ReCentre();
			}

			// Example: bounds 20 units wide need CeilToInt(1.25) = 2 cells, and the second
			// ReCentre then centres on the new footprint.
			Width = Mathf.CeilToInt(Bounds.size.x / 16);
			Height = Mathf.CeilToInt(Bounds.size.z / 16);

			ReCentre();
		}

		void EncapsulateBounds(Bounds bounds)
		{
			// Bounds that are zero in both centre and extents contribute nothing and are skipped.
			if (bounds.center == Vector3.zero && bounds.extents == Vector3.zero)
			{
				return;
			}
			if (BoundsInited == false)
			{
				this.Bounds = bounds;
				BoundsInited = true;
			}
			else
			{
				Bounds.Encapsulate(bounds);
			}

			bounds.center -= transform.position;
		}

		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(Bounds.center + transform.position, Bounds.size);
		}

		void OnDrawGizmos()
		{
			float GridSize = 16;

			Vector3 pos = transform.position;
			Vector3 size = new Vector3(GridSize, 0.2f, GridSize);

			Color colour = Color.yellow;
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
