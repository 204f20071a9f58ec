/*
 * Sleep pose entered when a grounded entity holds down. Crouch halts the entity and spawns a zzz
 * particle effect on it; losing control stops emission and destroys the effect after a delay.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager {
	public class SleepController : EntityController, ICrouchController {
		public GameObject zzzParticle;

		private ParticlePlayground.PlaygroundParticlesC zzzParticleActive;
		[HideInInspector]
		public Vector3 zzzPos;

		public override bool WantsControl { get { return entity.Grounded && entity.Input.VerticalAxisDigital == -1; } }
		public override bool Crouching { get { return true; } }
		public override int FacingDirection { get { return 0; } }
		public override AnimationState AnimationState { get { return AnimationState.Sleep; } }
		public bool WantsCrouch { get { return WantsControl; } }

		public void Crouch() {
			entity.SetVelocityX(0);

			if (zzzParticle) {
				// The horizontal offset is mirrored by the last faced direction and flipped again
				// when invertedDirection is set, so zzzPos.x 0.5 facing -1 gives -0.5.
				var zzz = Instantiate(
					zzzParticle,
					transform.position + new Vector3(
						zzzPos.x * entity.LastFacedDirection * (entity.invertedDirection ? -1 : 1),
						zzzPos.y
					),
					Quaternion.identity
				);
				zzz.transform.parent = transform;

				zzzParticleActive = zzz.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
			}
		}

		/// <summary>
		/// Emission stops first so that live particles fade out with lifetime 2, and the object is
		/// destroyed 4 seconds later, after they are gone.
		/// </summary>
		public override void OnLoseControl(EntityController forController) {
			if (zzzParticleActive) {
				zzzParticleActive.emit = false;
				zzzParticleActive.lifetime = 2;
				StartCoroutine(DestroyZzzParticle(zzzParticleActive));
			}
		}

		private IEnumerator DestroyZzzParticle(ParticlePlayground.PlaygroundParticlesC zzz) {
			yield return new WaitForSeconds(4);
			Destroy(zzz.gameObject);
		}
	}
}
