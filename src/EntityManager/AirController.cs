/*
 * Moves an entity through the air and handles its jumps. WantsJump decides whether a jump may
 * start, and Jump flags the start and runs DoJump, which sets the upward velocity after an
 * animation delay and counts the jump. While jumpStart keeps WantsControl true, DoMove ends that
 * start phase once the entity has left the ground. MoveInX then applies acceleration, drag and a
 * speed cap, and MoveInY applies variable-height and normal gravity. Two getters change state when
 * read: WantsJump resets the jump count and AnimationState consumes the jump-animation flag.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
  public class AirController : EntityController, IAirController
  {
    public float jumpVelocity;
    public float consecutiveJumpVelocity;
    // Time it takes to launch after the jump animation starts.
    public float jumpDelay;
    // Delay when the character is running.
    public float runningJumpDelay;
    public int maxJumps;
    public float ignoreSpeed = 0.1f;

    /// <summary>
    /// Jumps made since the entity was last grounded; the WantsJump getter resets it to 0 and
    /// DoJump increments it at each launch.
    /// </summary>
    protected int jumpCounter;

    public float acceleration;
    public float maxSpeed;
    public float drag;
    public bool useAnalogueInput;

    protected float readyToJumpTimer;
    protected bool jumpStart;
    protected bool jumpButtonHeld;
    protected float jumpTimer;
    /// <summary>
    /// Becomes true once the entity has left the ground or 0.1 seconds have passed since Jump, so
    /// DoMove does not end the jump while still on the takeoff ground.
    /// </summary>
    protected bool ungroundedOnce;

    protected bool showJumpStartedAnimation;
    protected bool hasReceivedCounterInput;
    protected int initialDirection;
    protected bool hasJumpSprint;

    public bool JumpButtonHeld
    {
      get { return jumpButtonHeld; }
      set { jumpButtonHeld = value; }
    }

    public override AnimationState AnimationState
    {
      get
      {
        // Reading the property clears the flag, so Jump is returned for one read and later reads
        // fall through to Airborne or Fall by vertical velocity.
        if ( showJumpStartedAnimation )
        {
          showJumpStartedAnimation = false;
          return AnimationState.Jump;
        }

        if ( entity.Velocity.y >= 0.0f )
          return AnimationState.Airborne;
        else
          return AnimationState.Fall;
      }
    }

    public override int FacingDirection
    {
      get
      {
        // While mining, the entity faces the targeted block: -1 if the block is left of it,
        // otherwise 1.
        if ( entity.Hands && entity.Hands.Mining )
        {
          var blockCoords = BlockRaycast.GetWorldCoordinates();
          if ( blockCoords.x < transform.position.x )
            return -1;
          else
            return 1;
        }

        return entity.Input.HorizontalAxisDigital;
      }
    }

    public bool WantsJump
    {
      get
      {
        if ( entity.IsColliding( RaycastDirection.Up, false ) )
          return false;

        // Reading this getter while grounded resets the jump count.
        if ( entity.Grounded )
          jumpCounter = 0;

        // Air jumps need a jump already counted, so walking off a ledge gives none. With maxJumps
        // 2, a ground jump sets the count to 1, one press in the air is accepted and a third is
        // refused. The !jumpStart check blocks a repeat while a launch is pending.
        if ( entity.Grounded || jumpCounter != 0 )
        {
          if ( jumpCounter < maxJumps && entity.Input.GetKeyDown( "Jump" ) && !jumpStart )
            return true;
        }

        return false;
      }
    }

    public void Jump()
    {
      jumpStart = true;
      jumpButtonHeld = true;

      if ( entity.Grounded )
        ungroundedOnce = false;

      // After 0.1 seconds DoMove treats the jump as having left the ground even if contact is
      // still reported.
      jumpTimer = Time.time + 0.1f;

      // Sprinting with any stamina left costs 8 stamina and sets hasJumpSprint.
      if ( entity.Input.SprintButton && entity.EntityInfo.CurrentStamina > 0 )
      {
        hasJumpSprint = true;
        entity.EntityInfo.SpendStamina( 8 );
      }
      else
      {
        hasJumpSprint = false;
      }

      StartCoroutine( DoJump() );
    }

    IEnumerator DoJump()
    {
      // The delay is picked from the animation state at the moment the coroutine starts.
      yield return new WaitForSeconds( entity.AnimationState == AnimationState.Run ? runningJumpDelay : jumpDelay );

      // The first jump uses jumpVelocity and every later one uses consecutiveJumpVelocity, because
      // the counter is only incremented afterwards.
      entity.SetVelocityY( jumpCounter == 0 ? jumpVelocity : consecutiveJumpVelocity );

      jumpCounter++;

      // Records the direction of horizontal motion at launch; MoveInX withholds air acceleration
      // until the player counters it.
      if ( entity.Velocity.x > 0 )
      {
        initialDirection = 1;
      }
      else if ( entity.Velocity.x < 0 )
      {
        initialDirection = -1;
      }
      else
      {
        initialDirection = 0;
      }

      hasReceivedCounterInput = false;
    }

    public override void DoMove()
    {
      if ( !entity.ReallyGrounded || Time.time > jumpTimer )
        ungroundedOnce = true;

      if ( jumpStart )
      {
        // Landing after leaving the ground ends the jump. Otherwise jumpStart is cleared once the
        // entity is airborne or falling, and the Jump animation is flagged.
        if ( ungroundedOnce && entity.Grounded && entity.Velocity.y < 0.5f )
        {
          jumpStart = false;
        }
        else
        {
          if ( !entity.Grounded || entity.Velocity.y < 0 )
            jumpStart = false;

          showJumpStartedAnimation = true;
        }
      }

      MoveInX();
      MoveInY();
    }

    protected virtual void MoveInX()
    {
      if ( !hasReceivedCounterInput )
      {
        // For example, with initialDirection 1 and speed 7 above a maxSpeed of 5, acceleration
        // stays off until the player presses left or drag brings the speed down to 5.
        if ( initialDirection == 0 || entity.Input.HorizontalAxisDigital == -initialDirection || Mathf.Abs( entity.Velocity.x ) <= maxSpeed )
          hasReceivedCounterInput = true;
      }

      // Apply drag.
      if ( entity.Input.HorizontalAxisDigital == 0 || entity.Velocity.x < -maxSpeed || entity.Velocity.x > maxSpeed )
      {
        // Drag removes vx * drag * deltaTime, so vx 4, drag 2 and deltaTime 0.02 take off 0.16.
        // Any speed under ignoreSpeed snaps to 0.
        if ( entity.Velocity.x > 0 )
        {
          entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0f );
          if ( entity.Velocity.x < 0f || entity.Velocity.x < ignoreSpeed )
            entity.SetVelocityX( 0f );
        }
        else if ( entity.Velocity.x < 0 )
        {
          entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0f );
          if ( entity.Velocity.x > 0f || entity.Velocity.x > -ignoreSpeed )
            entity.SetVelocityX( 0f );
        }
      }

      if ( hasReceivedCounterInput )
      {
        // Don't try to accelerate beyond max speed.
        float additionalX = ( useAnalogueInput ? entity.Input.HorizontalAxis : entity.Input.HorizontalAxisDigital ) * acceleration * Time.deltaTime;
        // The speed is clamped only when already moving that way: maxSpeed 5, vx 4.9 and
        // additionalX 0.3 set vx to 5. Input against the motion is added without a clamp.
        if ( entity.Velocity.x + additionalX > maxSpeed && entity.Velocity.x > 0.0f )
          entity.SetVelocityX( maxSpeed );
        else if ( entity.Velocity.x + additionalX < -maxSpeed && entity.Velocity.x < 0.0f )
          entity.SetVelocityX( -maxSpeed );
        else
          entity.AddVelocity( additionalX, 0.0f );
      }

      entity.Translate( entity.Velocity.x * Time.deltaTime, 0, false );
    }

    protected virtual void MoveInY()
    {
      // jumpButtonHeld stays true from Jump until the Jump key is released.
      if ( jumpButtonHeld )
      {
        if ( !entity.Input.GetKey( "Jump" ) )
          jumpButtonHeld = false;
      }
      else // Variable jump height.
      {
        // After release, rising speed gets extra gravity scaled by (vy - 1) * 0.3; vy 11 adds
        // three times the frame's gravity, which cuts the jump short.
        if ( entity.Velocity.y > 0 )
          entity.AddVelocity( 0.0f, entity.DefaultGravity * Time.deltaTime * ( entity.Velocity.y - 1.0f ) * 0.3f );
      }

      // Gravity is applied here on every frame, and ShouldApplyGravity returns false.
      entity.AddVelocity( 0.0f, entity.DefaultGravity * Time.deltaTime );
      entity.Translate( 0, entity.Velocity.y * Time.deltaTime, true );
    }

    public override void ForceStop()
    {
      jumpStart = false;
    }

    public override bool WantsControl
    {
      get
      {
        if ( jumpStart )
          return true;
        return false;
      }
    }

    public override void OnLoseControl( EntityController forController )
    {
      // Clearing jumpStart drops WantsControl, but a DoJump that is already waiting still sets the
      // velocity when it resumes.
      jumpStart = false;
    }

    public override bool ShouldApplyGravity
    {
      get { return false; }
    }
  }
}
