/*
 * Describes a short 2D ray that ends at End, a point in the owner transform's local space, and
 * points along one of four axis directions rotated by the transform. The ray starts Length behind
 * that point and runs forward to it. Length grows with how far the entity moved that way since
 * lastFramePosition, so a fast frame is still swept. Each cast stores its results in lastHit or
 * lastHits.
 */
using System;
using UnityEngine;

namespace EntityManager
{
	[Serializable]
	public class EntityRaycast
	{
		[SerializeField] private RaycastDirection direction;

		[SerializeField] private Vector2 end = Vector2.zero;

		[SerializeField] private Transform transform;
		[SerializeField] private Entity entity;
		public const float minLength = 0.1f;
		public float verticalMinLength = 0.1f;
		public RaycastHit2D lastHit;
		public RaycastHit2D[] lastHits;

		public RaycastDirection Direction { get => direction; set => direction = value; }
		public Vector2 End { get => end; set => end = value; }
		public Vector2 WorldEnd => Transform.position + Transform.rotation * End;
		public Vector2 PositionWorldEnd(Vector3 position) => position + Transform.rotation * End;

		/// <summary>
		/// Example: End (0, −0.5), direction Down, no rotation, and a fall of 0.3 give Length 0.4,
		/// so Origin sits 0.1 below the transform.
		/// </summary>
		public Vector2 Origin => WorldEnd - (Vector2)(Transform.rotation * (Vector3)GetDirection() * Length);

		public Transform Transform { get => transform; set => transform = value; }
		public Entity Entity { get => entity; set => entity = value; }
		public float Length
		{
			get
			{
				// Without an entity, the length falls back to minLength after logging.
				if (Entity == null)
				{
					Debug.LogError("Smart Raycasts need a Entity Controller Reference");
					return minLength;
				}

				switch (direction)
				{
					case RaycastDirection.Down:
						// Only movement toward the ray's direction lengthens it; Max clamps
						// movement away to 0.
						return verticalMinLength + Mathf.Max(0, entity.lastFramePosition.y - entity.transform.position.y);
					case RaycastDirection.Right:
						return minLength + Mathf.Max(0, entity.transform.position.x - entity.lastFramePosition.x);
					case RaycastDirection.Left:
						return minLength + Mathf.Max(0, entity.lastFramePosition.x - entity.transform.position.x);
					case RaycastDirection.Up:
						return verticalMinLength + Mathf.Max(0, entity.transform.position.y - entity.lastFramePosition.y);
					default:
						return minLength;
				}
			}
		}

		public bool Raycast(int layerMask, float extraLength = 0)
		{
			// extraLength pushes the cast past End while the origin stays put.
			lastHit = Physics2D.Raycast(Origin, Transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if (lastHit)
				return true;

			return false;
		}
		public bool RaycastExtraOrigin(int layerMask, float extraOrigin)
		{
			// Starts extraOrigin further back but keeps Length, so the cast stops extraOrigin
			// short of End.
			Vector2 start = WorldEnd - (Vector2)(Transform.rotation * (Vector3)GetDirection() * (Length + extraOrigin));
			lastHit = Physics2D.Raycast(start, Transform.rotation * GetDirection(), Length, layerMask);
			if (lastHit)
				return true;

			return false;
		}
		public bool RaycastAll(int layerMask, float extraLength = 0)
		{
			lastHits = Physics2D.RaycastAll(Origin, Transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if (lastHits != null && lastHits.Length > 0)
				return true;

			return false;
		}
		public bool RaycastFromPosition(Vector3 pos, int layerMask, float extraLength = 0)
		{
			// Same geometry as Origin, but measured from pos instead of the transform's position.
			Vector2 start = pos + Transform.rotation * End - Transform.rotation * (Vector3)GetDirection() * Length;
			lastHit = Physics2D.Raycast(start, Transform.rotation * GetDirection(), Length + extraLength, layerMask);
			if (lastHit)
				return true;

			return false;
		}

		public Vector2 GetDirection()
		{
			switch (this.Direction)
			{
				case RaycastDirection.Down:
					return new Vector2(0, -1);
				case RaycastDirection.Up:
					return new Vector2(0, 1);
				case RaycastDirection.Right:
					return new Vector2(1, 0);
				case RaycastDirection.Left:
					return new Vector2(-1, 0);
				default:
					// Any other direction gives zero, which makes Origin equal WorldEnd.
					return Vector2.zero;
			}
		}
	}
}
