/*
 * Moves a platformer entity horizontally each frame and derives a matching animation state and
 * facing direction from the same input and velocity. DoMove picks a speed cap from swim depth, run
 * and sprint buttons, stamina and what the hands are doing. It then applies friction when there is
 * no input or the speed is over the cap, adds input-scaled acceleration clamped to the cap, drains
 * stamina while sprinting and translates the entity. A looping sound instance is spawned on demand
 * and kept until running stops or control is lost.
 */
using UnityEngine;

namespace EntityManager
{
  /// <summary>
  /// Handles movements for a platformer controller. For use with IGroundController.
  /// </summary>
  public class GroundController : EntityController, IGroundController
  {
    #region Public Variables

    public float acceleration;
    public float walkMaxSpeed;
    public float walkMaxSpeedBoosted;
    public float runMaxSpeed;
    public float sprintMaxSpeed;
    public bool hasSlide;
    public float friction;
    public float ignoreSpeed;
    public float ignoreForce;
    public bool useAnalogueInput;
    public bool useBackWalkInput;

    private bool boostWalkSpeed;
    public bool BoostWalkSpeed
    {
      get
      {
        return boostWalkSpeed;
      }
      set
      {
        boostWalkSpeed = value;
      }
    }
    /// <summary>
    /// Turning BoostWalkSpeed on swaps the walk cap to walkMaxSpeedBoosted, so every walking branch
    /// of DoMove uses the boosted value.
    /// </summary>
    public float WalkMaxSpeed
    {
      get
      {
        if (boostWalkSpeed)
        {
          return walkMaxSpeedBoosted;
        }
        else
        {
          return walkMaxSpeed;
        }
      }
    }

    private ISwimController swimController;
    /// <summary>
    /// Fetched lazily from the entity and cached, but a null result is not cached, so it is
    /// requested again on every access until one exists.
    /// </summary>
    private ISwimController SwimController
    {
      get
      {
        if (swimController == null)
        {
          swimController = entity.SwimController;
        }
        return swimController;
      }
    }

    public SFX loopSound;
    private SFX loopSoundInstance;

    public override AnimationState AnimationState
    {
      get
      {
        // When there is no input, or the input opposes the current velocity, an entity that is
        // already Idle stays Idle rather than switching to a walk or run pose.
        if (entity.Input.HorizontalAxisDigital == 0 || 
              (entity.Input.HorizontalAxisDigital == 1 && entity.Velocity.x < 0) ||
              (entity.Input.HorizontalAxisDigital == -1 && entity.Velocity.x > 0))
        {
          if (entity.AnimationState == global::EntityManager.AnimationState.Idle)
          {
            return global::EntityManager.AnimationState.Idle;
          }
        }

        if (entity.Input.HorizontalAxisDigital > 0)
        {
          // Plowing blocks running, so a plowing entity holding run still gets the walk states.
          if (entity.Input.RunButton && !(entity.Hands && entity.Hands.Plowing))
          {
            if (entity.FacingDirection < 0)
            {
              return global::EntityManager.AnimationState.BackRun;
            }

            if (entity.Input.SprintButton && entity.EntityInfo.CurrentStamina > 0)
            {
              return global::EntityManager.AnimationState.Sprint;
            }

            return global::EntityManager.AnimationState.Run;
          }
          else
          {
            if (entity.FacingDirection < 0)
            {
              return global::EntityManager.AnimationState.BackWalk;
            }

            return global::EntityManager.AnimationState.Walk;
          }
        }
        else if (entity.Input.HorizontalAxisDigital < 0)
        {
          if (entity.Input.RunButton && !(entity.Hands && entity.Hands.Plowing))
          {
            if (entity.FacingDirection > 0)
            {
              return global::EntityManager.AnimationState.BackRun;
            }

            if (entity.Input.SprintButton && entity.EntityInfo.CurrentStamina > 0)
            {
              return global::EntityManager.AnimationState.Sprint;
            }

            return global::EntityManager.AnimationState.Run;
          }
          else
          {
            if (entity.FacingDirection > 0)
            {
              return global::EntityManager.AnimationState.BackWalk;
            }

            return global::EntityManager.AnimationState.Walk;
          }
        }

        // With no horizontal input, a slide is reported while speed is at least 70% of
        // runMaxSpeed; with runMaxSpeed 10 that means a speed of 7 or more.
        if (hasSlide)
        {
          if (entity.Velocity.x != 0 && Mathf.Abs(entity.Velocity.x) >= runMaxSpeed * 0.7f)
          {
            return global::EntityManager.AnimationState.Slide;
          }
        }

        return global::EntityManager.AnimationState.Idle;
      }
    }

    public override int FacingDirection
    {
      get
      {
        if (entity.Hands)
        {
          // While mining or plowing, the entity faces the block under the cursor, whatever the
          // movement input says.
          if (entity.Hands.Mining || entity.Hands.Plowing)
          {
            if (global::BlockRaycast.GetWorldCoordinates().x < transform.position.x)
            {
              return -1;
            }
            else
            {
              return 1;
            }
          }
        }

        if (entity.AnimationState == global::EntityManager.AnimationState.Slide)
        {
          if (entity.Velocity.x > 0)
          {
            return 1;
          }
          else if (entity.Velocity.x < 0)
          {
            return -1;
          }
        }

        // Holding BackWalk flips the facing against the input so the entity moves backwards. With
        // no input this returns 0.
        if (useBackWalkInput ? entity.Input.GetKey("BackWalk") : false)
        {
          return entity.Input.HorizontalAxisDigital * -1;
        }

        return entity.Input.HorizontalAxisDigital;
      }
    }

    #endregion

    #region Public Methods

    public override void DoMove()
    {
      float maxSpeed;

      float horAcceleration = this.acceleration;
      // At chest depth or deeper the swim controller's acceleration is used and every cap is
      // limited by its MaxSpeed; running with a bow at runMaxSpeed 10 and a swim MaxSpeed of 5
      // gives min(7, 5) = 5.
      if (this.SwimController != null && this.SwimController.GetDeepness() >= LiquidDeepness.Chest)
      {
        horAcceleration = this.SwimController.Acceleration;
        if (entity.Input.RunButton && !(entity.Hands && entity.Hands.Plowing))
        {
          if (entity.Hands)
          {
            maxSpeed = Mathf.Min(entity.Hands.HoldingBow || entity.Hands.UsingItem || entity.Hands.Mining ? this.runMaxSpeed * 0.7f : this.runMaxSpeed, this.SwimController.MaxSpeed);
          }
          else
          {
            maxSpeed = Mathf.Min(this.runMaxSpeed, this.SwimController.MaxSpeed);
          }
        }
        else
        {
          maxSpeed = Mathf.Min(WalkMaxSpeed, this.SwimController.MaxSpeed);
        }
      }
      else if (entity.Input.RunButton && !(entity.Hands && entity.Hands.Plowing))
      {
        if (entity.Hands && (entity.Hands.HoldingBow || entity.Hands.UsingItem || entity.Hands.Mining))
        {
          maxSpeed = this.runMaxSpeed * 0.7f;
        }
        else if (entity.Input.SprintButton && entity.EntityInfo.CurrentStamina > 0)
        {
          maxSpeed = this.sprintMaxSpeed;
        }
        else
        {
          maxSpeed = this.runMaxSpeed;
        }
      }
      else
      {
        maxSpeed = WalkMaxSpeed;
      }

      // Net effect is maxSpeed × 0.714: a run cap of 10 becomes 14.29, then 7.14.
      if (entity.Input.HorizontalAxisDigital != entity.FacingDirection)
      {
        // Go slower if backwards
        maxSpeed /= 0.7f;

        maxSpeed /= 2;
      }

      // Friction also runs while over the cap, so speed left over from sprinting decays toward the
      // new cap instead of being cut off.
      if (entity.Input.HorizontalAxisDigital == 0 || entity.Velocity.x < -maxSpeed || entity.Velocity.x > maxSpeed)
      {
        if (entity.Velocity.x > 0)
        {
          // Each frame removes friction × deltaTime of the current speed: 5 with friction 4 at
          // deltaTime 0.02 drops to 4.6.
          entity.AddVelocity(-entity.Velocity.x * friction * Time.deltaTime, 0);

          // Snaps to zero once the speed falls under ignoreSpeed or overshoots past zero, so
          // friction never leaves a tiny endless drift.
          if (entity.Velocity.x < 0 || entity.Velocity.x < ignoreSpeed)
          {
            entity.SetVelocityX(0);
          }
        }
        else if (entity.Velocity.x < 0)
        {
          entity.AddVelocity(-entity.Velocity.x * friction * Time.deltaTime, 0);

          if (entity.Velocity.x > 0 || entity.Velocity.x > -ignoreSpeed)
          {
            entity.SetVelocityX(0);
          }
        }
      }

      // horAcceleration is overwritten below with this frame's velocity change, so it no longer
      // holds a rate after that line.
      float axis = useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital;

      if (Mathf.Abs(entity.Input.HorizontalAxisDigital * horAcceleration) > ignoreForce)
      {
        horAcceleration = axis * horAcceleration * Time.deltaTime;

        // Pushing against the current motion drops velocity to zero first, giving an instant turn
        // instead of a slow reversal.
        if ((entity.Velocity.x > 0 && axis < 0) || (entity.Velocity.x < 0 && axis > 0))
        {
          entity.SetVelocityX(0);
        }

        // Clamps to the cap only when starting below it; with cap 6, velocity 5.9 and a step of
        // 0.3 the result is 6. An entity already above the cap is left for friction to slow.
        if (entity.Velocity.x + horAcceleration > maxSpeed)
        {
          if (entity.Velocity.x < maxSpeed)
          {
            entity.SetVelocityX(maxSpeed);
          }
        }
        else if (entity.Velocity.x + horAcceleration < -maxSpeed)
        {
          if (entity.Velocity.x > -maxSpeed)
          {
            entity.SetVelocityX(-maxSpeed);
          }
        }
        else
        {
          entity.AddVelocity(horAcceleration, 0);
        }
      }

      // Drains 8 stamina per second while sprint is held and speed exceeds the normal run cap.
      if (entity.Input.SprintButton && Mathf.Abs(entity.Velocity.x) > runMaxSpeed)
      {
        Entity.EntityInfo.SpendStamina(Time.deltaTime * 8);
      }

      // Position is integrated here from the velocity left after friction, acceleration and
      // clamping.
      entity.Translate(entity.Velocity.x * Time.deltaTime, 0);

      if (loopSound)
      {
        // The loop plays only while run is held and the entity moves faster than 0.5.
        if (entity.Input.RunButton && Mathf.Abs(entity.Velocity.x) > 0.5f)
        {
          PlayLoopSound();
        }
        else
        {
          StopLoopSound();
        }
      }
    }

    #endregion

    #region Private Methods

    private void PlayLoopSound()
    {
      // At most one instance is kept; repeated calls while it exists do nothing.
      if (!loopSoundInstance)
      {
        loopSoundInstance = AudioManager.Instance.SpawnAndPlay(this.loopSound, transform);
      }
    }

    private void StopLoopSound()
    {
      if (loopSoundInstance)
      {
        loopSoundInstance.Stop();
        // Clearing the reference lets the next PlayLoopSound spawn a fresh instance.
        loopSoundInstance = null;
      }
    }

    #endregion

    #region EntityController overrides

    public override void OnLoseControl(EntityController forController)
    {
      // Stops the loop so it does not keep playing while another controller drives the entity.
      StopLoopSound();
    }

    #endregion
  }
}
