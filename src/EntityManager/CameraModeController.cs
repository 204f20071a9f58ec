/*
 * Moves an entity freely in two dimensions, with collisions and gravity switched off. Each DoMove
 * applies drag and then input acceleration on X and Y separately, caps the result at maxSpeed and
 * translates the entity by the resulting velocity. The first DoMove after taking control runs
 * Activate. If the game manager's hidePlayerOnCameraMode flag is set, Activate hides the character
 * renderers, stops simulating the listed rigidbodies and deactivates the listed objects.
 * OnLoseControl undoes all of this through Deactivate. The active flag records which of the two
 * states is in place.
 */
using UnityEngine;

namespace EntityManager
{
    public class CameraModeController : EntityController
    {
        public float acceleration;
        public float maxSpeed;
        public float drag;
        public MeshRenderer[] charRenderer;
        public Rigidbody2D[] toDeactivate;
        public Transform[] toDisable;

        /// <summary>
        /// Stays false until the first DoMove. Deactivate clears it, so the next time this
        /// controller gains control, Activate runs again.
        /// </summary>
        private bool active = false;

        public override bool ShouldDoCollisions
        {
            get { return false; }
        }

        public override bool ShouldApplyGravity
        {
            get { return false; }
        }

        public override int FacingDirection
        {
            get
            {
                // A dead zone of 0.3 applies: an axis value of 0.2 gives a facing of 0, while 0.5
                // gives the digital sign of the axis.
                if(Mathf.Abs(entity.Input.HorizontalAxis) > 0.3f)
                {
                    return entity.Input.HorizontalAxisDigital;
                }

                return 0;
            }
        }

        private void Activate()
        {
            active = true;
            // active is set even when nothing is hidden, so Activate still runs only once per
            // control period.
            if (GameManager.Instance.hidePlayerOnCameraMode) {
                foreach (var render in charRenderer)
                {
                    render.enabled = false;
                }
                foreach (var rigid in toDeactivate)
                {
                    rigid.simulated = false;
                }
                foreach (var transf in toDisable)
                {
                    transf.gameObject.SetActive(false);
                }
            }
        }

        private void Deactivate()
        {
            active = false;
            // Every listed renderer, rigidbody and object is re-enabled, whether or not Activate
            // hid it.
            foreach (var render in charRenderer)
            {
                render.enabled = true;
            }
            foreach (var rigid in toDeactivate)
            {
                rigid.simulated = true;
            }
            foreach (var transf in toDisable)
            {
                transf.gameObject.SetActive(true);
            }
        }

        public override void DoMove()
        {
            // Activation happens lazily on the first move, because no hook on gaining control is
            // used here.
            if(!active) {
                Activate();
            }
            MoveInX();
            MoveInY();
        }

        public override void OnLoseControl(EntityController forController)
        {
            Deactivate();
        }

        protected virtual void MoveInX()
        {
            // Drag takes away velocity times drag times deltaTime, for example 4 - 4*5*0.02 = 3.6.
            // If drag*deltaTime is above 1, the subtraction would flip the sign, so the velocity
            // is clamped to 0 instead.
            if (entity.Velocity.x > 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x < 0)
                {
                    entity.SetVelocityX(0);
                }
            }
            else if (entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * drag * Time.deltaTime, 0);
                if (entity.Velocity.x > 0)
                {
                    entity.SetVelocityX(0);
                }
            }

            // The digital axis value is scaled by acceleration and deltaTime, so this is the
            // velocity change for this frame.
            float accelerate =
                entity.Input.HorizontalAxisDigital * acceleration * Time.deltaTime;

            // If this step would cross the cap from below, velocity is set exactly to the cap:
            // with maxSpeed 10, vx 9.8 and accelerate 0.5, vx becomes 10. A velocity already at or
            // above the cap falls through to the plain add, and only drag brings it down.
            if (entity.Velocity.x + accelerate > maxSpeed && entity.Velocity.x < maxSpeed)
            {
                entity.SetVelocityX(maxSpeed);
            }
            else if (entity.Velocity.x + accelerate < -maxSpeed && entity.Velocity.x > -maxSpeed)
            {
                entity.SetVelocityX(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(accelerate, 0);
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }

        /// <summary>
        /// Mirrors MoveInX on the vertical axis, using VerticalAxisDigital and the y velocity.
        /// </summary>
        protected virtual void MoveInY()
        {
            if (entity.Velocity.y > 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y < 0)
                {
                    entity.SetVelocityY(0);
                }
            }
            else if (entity.Velocity.y < 0)
            {
                entity.AddVelocity(0, -entity.Velocity.y * drag * Time.deltaTime);
                if (entity.Velocity.y > 0)
                {
                    entity.SetVelocityY(0);
                }
            }

            float accelerate =
                entity.Input.VerticalAxisDigital * acceleration * Time.deltaTime;

            if (entity.Velocity.y + accelerate > maxSpeed && entity.Velocity.y < maxSpeed)
            {
                entity.SetVelocityY(maxSpeed);
            }
            else if (entity.Velocity.y + accelerate < -maxSpeed && entity.Velocity.y > -maxSpeed)
            {
                entity.SetVelocityY(-maxSpeed);
            }
            else
            {
                entity.AddVelocity(0, accelerate);
            }

            entity.Translate(0, entity.Velocity.y * Time.deltaTime, true);
        }
    }
}
