/*
 * Moves a child between its normal local pose, captured in Awake, and the flipped pose set in the
 * inspector, following the entity's facing direction. The subscription made in OnEnable is removed
 * in OnDisable.
 */
using UnityEngine;

namespace EntityManager
{
	public class FlipWithEntity : MonoBehaviour
	{
		public Entity entity;
		public Vector3 flippedPos;
		public Vector3 flippedRotation;

		private Vector3 normalPos;
		private Vector3 normalRotation;

		void Awake()
		{
			normalPos = transform.localPosition;
			normalRotation = transform.localRotation.eulerAngles;
		}

		void OnEnable()
		{
			entity.DirectionChanged += OnDirectionChanged;
			// Here zero or positive facing selects the normal pose, whereas OnDirectionChanged
			// uses the normal pose only for strictly positive facing.
			if (entity.LastFacedDirection >= 0)
			{
				transform.localPosition = normalPos;
				transform.localEulerAngles = normalRotation;
			}
			else
			{
				transform.localPosition = flippedPos;
				transform.localEulerAngles = flippedRotation;
			}
		}

		void OnDisable()
		{
			entity.DirectionChanged -= OnDirectionChanged;
		}

		void OnDirectionChanged(int direction)
		{
			if (entity.LastFacedDirection > 0)
			{
				transform.localPosition = normalPos;
				transform.localEulerAngles = normalRotation;
			}
			else
			{
				transform.localPosition = flippedPos;
				transform.localEulerAngles = flippedRotation;
			}
		}
	}
}
