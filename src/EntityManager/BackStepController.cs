/*
 * Performs a backwards hop when SpecialMove is released. WantsAction gates it on grounding,
 * cooldown, menus, knockback and stamina. Action pays the stamina, raises BackStep and, after
 * startDelay, DoAction pushes the entity away from where it faces. The AnimationState getter also
 * switches phase: once minDuration has passed and the entity is grounded, it starts the end phase
 * with a short reverse slide. WantsControl holds until that end phase runs out.
 */
using System;
using System.Collections;
using UnityEngine;

namespace EntityManager
{
  public class BackStepController : EntityController, ICustomController
  {
    public int staminaCost;
    public float ignoreSpeed = 0.1f;
    public Vector2 distance;
    public float startDelay;
    public float minDuration;
    public float endDuration;
    public float cooldown;

    float endTimer;
    float minTimer;
    bool endStarted;
    float timer;
    int direction;
    public SFX sound;

    public event EventHandler BackStep;

    void OnBackStep()
    {
      // Copying the delegate to a local keeps the null check and the call on the same subscriber
      // list.
      var handler = BackStep;
      if ( handler != null )
        handler( this, EventArgs.Empty );
    }

    public override int FacingDirection
    {
      get { return 0; }
    }

    public bool WantsAction
    {
      get
      {
        // Triggers on the release of SpecialMove, and not while InputManager still reports it as
        // held.
        if ( !entity.Input.GetKeyUp( "SpecialMove" ) || InputManager.Instance.SpecialMoveHeld() )
          return false;

        // timer holds the cooldown end set by Action; a cooldown of 1 at time 10 blocks retries
        // until after 11.
        if ( !entity.ReallyGrounded || Time.time <= timer )
          return false;

        if ( ( entity.CompareTag( "Player" ) && ( PointerOverCanvas.over || MenuManager.Instance.CurrentTab != MenuManager.Tab.None ) ) ||
          entity.AnimationState == AnimationState.Knockback ||
          entity.AnimationState == AnimationState.KnockbackEnd )
        {
          return false;
        }

        // Stamina must be strictly above the cost: with a cost of 10 and 10 stamina, the move is
        // refused and a warning is shown.
        if ( entity.EntityInfo.CurrentStamina <= staminaCost )
        {
          MessageManager.Instance.AddLangWarningMessage( "ui.NoStamina" );
          return false;
        }

        return true;
      }
    }

    public void Action()
    {
      direction = entity.LastFacedDirection;

      if ( sound )
        AudioManager.Instance.SpawnAndPlay( sound, entity.transform, false );

      OnBackStep();

      entity.EntityInfo.SpendStamina( staminaCost );
      minTimer = Time.time + minDuration;
      endStarted = false;
      StartCoroutine( DoAction() );
      timer = Time.time + cooldown;
    }

    IEnumerator DoAction()
    {
      yield return new WaitForSeconds( startDelay );
      // The -1 sends the entity opposite to its facing: facing right with distance.x 4 gives an x
      // velocity of -4.
      entity.Velocity = new Vector2( direction * -1 * distance.x, distance.y );
    }

    public override AnimationState AnimationState
    {
      get
      {
        if ( Time.time > minTimer && entity.Grounded )
        {
          // endStarted makes the end timer and the slide velocity be set once per step.
          if ( !endStarted )
          {
            endStarted = true;
            endTimer = Time.time + endDuration;

            // Facing right, this gives a slide of -2.5, opposite to the facing.
            entity.SetVelocityX( 2.5f * entity.LastFacedDirection * -1f );
          }
          return AnimationState.BackStepEnd;
        }
        return AnimationState.Backstep;
      }
    }

    public override void DoMove()
    {
      MoveInX();
      MoveInY();
    }

    protected virtual void MoveInX()
    {
      // A fixed drag of 3 removes 3 * vx * deltaTime per frame, and speeds under ignoreSpeed snap
      // to 0.
      float drag = 3f;

      if ( entity.Velocity.x > 0 )
      {
        entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0 );
        if ( entity.Velocity.x < 0f || entity.Velocity.x < ignoreSpeed )
          entity.SetVelocityX( 0f );
      }
      else if ( entity.Velocity.x < 0 )
      {
        entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0 );
        if ( entity.Velocity.x > 0f || entity.Velocity.x > -ignoreSpeed )
          entity.SetVelocityX( 0f );
      }

      entity.Translate( entity.Velocity.x * Time.deltaTime, 0, false );
    }

    protected virtual void MoveInY()
    {
      entity.Translate( 0, entity.Velocity.y * Time.deltaTime, true );
    }

    public override bool WantsControl
    {
      get
      {
        // Until the end phase starts, control is kept however long it takes to land after
        // minDuration.
        if ( !endStarted )
          return true;

        return Time.time < endTimer;
      }
    }

    public override void OnLoseControl( EntityController forController )
    {
      // With endStarted true, a zero endTimer makes WantsControl false.
      endTimer = 0;
      entity.SetVelocityX( 0 );
    }

    public bool CanStopOtherMovement
    {
      get { return true; }
    }

    public override bool AllowRestritiveMovement
    {
      get { return false; }
    }
  }
}
