/*
 * Tilts an entity's front and back paw transforms to follow the ground, and eases the entity's own
 * rotation back to level. Start records the initial facing and registers the component through
 * entity.RegisterVisibleRefresh, and Refresh does all the work. Each Refresh mirrors the paws on a
 * turn and casts a short ray down from above each paw. It then tilts the paw opposite the lower
 * ground toward the slope while easing the other paw flat. canRotate is set at the end of one
 * Refresh and gates tilting in the next.
 */
using UnityEngine;

namespace EntityManager
{
	public class RotateWithGround : MonoBehaviour, IVisibleRefresh
	{
		public Entity entity;
		public LayerMask layersToCheck;
		public float yOffset = 1;
		public Transform frontPawTransform;
		public Transform backPawTransform;

		public float rotationSpeed;
		public float checkDistance;
		bool canRotate = true;

		int lastDirection;

		/// <summary>
		/// True only during the Refresh that mirrored the paws, so the tilt snaps straight to its
		/// goal instead of easing from the old angle.
		/// </summary>
		bool justFlipped = false;
		bool keepSpriteUp;
		public bool KeepSpriteUp { get { return keepSpriteUp; } set { keepSpriteUp = value; } }

		void Start()
		{
			lastDirection = entity.invertedDirection ? -1 : 1;
			entity.RegisterVisibleRefresh(this);
		}

		public void Refresh()
		{
			justFlipped = false;
			// A direction of 0 keeps the current layout. On a real turn, negating each paw's local
			// x mirrors it, and its tilt is cleared.
			if (entity.LastFacedDirection != 0 &&
				 lastDirection != entity.LastFacedDirection)
			{
				lastDirection = entity.LastFacedDirection;
				backPawTransform.localEulerAngles = Vector3.zero;
				frontPawTransform.localEulerAngles = Vector3.zero;
				backPawTransform.localPosition = new Vector3(
						backPawTransform.localPosition.x * -1,
						backPawTransform.localPosition.y);
				frontPawTransform.localPosition = new Vector3(
						frontPawTransform.localPosition.x * -1,
						frontPawTransform.localPosition.y);
				justFlipped = true;
			}
			float frontPawZ = frontPawTransform.localEulerAngles.z;
			float backPawZ = backPawTransform.localEulerAngles.z;
			// localEulerAngles runs from 0 to 360. Mapping values such as 350 to -10 makes the
			// Lerps below take the short way round.
			if (frontPawZ > 180)
			{ frontPawZ -= 360; }
			if (backPawZ > 180)
			{ backPawZ -= 360; }
			// Both paws are reset before the rays and every branch below reapplies an angle from
			// the saved values. If canRotate or ReallyGrounded is false, they stay flat.
			backPawTransform.localEulerAngles = Vector3.zero;
			frontPawTransform.localEulerAngles = Vector3.zero;
			var outputFront = Physics2D.Raycast(
					 new Vector2(frontPawTransform.position.x, frontPawTransform.position.y + yOffset),
					 Vector3.down,
					 checkDistance * 0.5f,
					 layersToCheck.value
					 );
			var outputBack = Physics2D.Raycast(
					 new Vector2(backPawTransform.position.x, backPawTransform.position.y + yOffset),
					 Vector3.down,
					 checkDistance * 0.5f,
					 layersToCheck.value
					 );
			if (canRotate && entity.ReallyGrounded)
			{
				if (outputFront && outputBack)
				{
					if (outputFront.distance <= 1.4f || outputBack.distance <= 1.4f)
					{
						// The ray that travelled farther marks the lower ground. The angle from
						// that hit to the entity's height and the other paw's x goes to that other
						// paw. For example, a rise of 1 over a run of 1 gives 45 degrees.
						if (outputFront.distance > outputBack.distance)
						{
							float goalAngle = Mathf.Atan2(
									entity.transform.position.y - outputFront.point.y,
									backPawTransform.position.x - outputFront.point.x) * Mathf.Rad2Deg;
							// Angles below -45 become 0 and those above 90 fold back. For example,
							// 120 gives -30, and 150 gives -(135 - 15 - 90) = -30.
							if (goalAngle < -45) { goalAngle = 0; }
							else if (goalAngle > 135)
							{
								goalAngle = -(135 - (goalAngle - 135) - 90);
							}
							else if (goalAngle > 90)
							{
								goalAngle = -(goalAngle - 90);
							}
							if (justFlipped)
							{
								backPawTransform.localEulerAngles = new Vector3(0, 0, goalAngle);
								frontPawTransform.localEulerAngles = new Vector3(0, 0, 0);
							}
							else
							{
								// Lerp clamps its factor to 0..1. With rotationSpeed 5 and a 0.02
								// s frame, each call closes 10% of the remaining gap.
								backPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
											 backPawZ,
											 goalAngle,
											 Time.deltaTime * rotationSpeed
											 ));
								frontPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
											 frontPawZ,
											 0,
											 Time.deltaTime * rotationSpeed
											 ));
							}
						}
						else
						{
							float goalAngle = Mathf.Atan2(
									entity.transform.position.y - outputBack.point.y,
									frontPawTransform.position.x - outputBack.point.x) * Mathf.Rad2Deg;
							if (goalAngle < -45) { goalAngle = 0; }
							else if (goalAngle > 135)
							{
								goalAngle = -(135 - (goalAngle - 135) - 90);
							}
							else if (goalAngle > 90)
							{
								goalAngle = -(goalAngle - 90);
							}
							if (justFlipped)
							{
								frontPawTransform.localEulerAngles = new Vector3(0, 0, goalAngle);
								backPawTransform.localEulerAngles = new Vector3(0, 0, 0);
							}
							else
							{
								frontPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
											 frontPawZ,
											 goalAngle,
											 Time.deltaTime * rotationSpeed
											 ));
								backPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
											 backPawZ,
											 0,
											 Time.deltaTime * rotationSpeed
											 ));
							}
						}
					}
					else
					{
						frontPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
									 frontPawZ,
									 0,
									 Time.deltaTime * rotationSpeed
									 ));
						backPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
									 backPawZ,
									 0,
									 Time.deltaTime * rotationSpeed
									 ));
					}
				}
				else
				{
					frontPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
								 frontPawZ,
								 0,
								 Time.deltaTime * rotationSpeed
								 ));
					backPawTransform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
								 backPawZ,
								 0,
								 Time.deltaTime * rotationSpeed
								 ));
				}
			}
			// With keepSpriteUp on, the next Refresh can tilt the paws only if the back ray was
			// longer than the front one. Without keepSpriteUp, canRotate always ends true. In
			// either case the body's z eases to 0 at a quarter of rotationSpeed.
			if (keepSpriteUp &&
				 outputBack.distance > outputFront.distance)
			{
				canRotate = true;
				float currentZ = transform.eulerAngles.z;
				if (currentZ > 180)
				{ currentZ -= 360; }
				transform.eulerAngles = new Vector3(0, 0, Mathf.Lerp(
							 currentZ,
							 0,
							 (Time.deltaTime * rotationSpeed) / 4
							 ));
			}
			else
			{
				canRotate = false;
				float currentZ = transform.localEulerAngles.z;
				if (currentZ != 0)
				{
					if (currentZ > 180)
					{ currentZ -= 360; }
					transform.localEulerAngles = new Vector3(0, 0, Mathf.Lerp(
							 currentZ,
							 0,
							 (Time.deltaTime * rotationSpeed) / 4
							 ));
				}
			}
			if (!keepSpriteUp)
			{ canRotate = true; }
		}
	}
}
