/*
 * Drives a timed backward leap triggered by pressing Backstep. Action records the facing, plays
 * the optional sound, sets absolute duration and stop timers, and starts an optional delayed
 * particle and a coroutine. After startDelay, that coroutine sets a velocity opposite to the
 * facing. While this controller has control, DoMove zeroes horizontal speed once stopTime has
 * passed, applies drag and moves the entity, and control ends after duration.
 */
using System.Collections;

using UnityEngine;

namespace EntityManager
{
  public class BigBackstepController : EntityController, ICustomController
  {
    public Vector2 distance;
    public float startDelay;
    public float duration;
    public float stopTime;

    public Particle particle;
    public float particleDelay;
    public bool particleInverted;

    float timer;
    float stopTimer;
    int direction;
    public SFX sound;

    public override int FacingDirection
    {
      get { return 0; }
    }

    public bool WantsAction
    {
      get
      {
        if ( entity.Input.GetKeyDown( "Backstep" ) )
          return true;
        return false;
      }
    }

    public void Action()
    {
      direction = entity.LastFacedDirection;

      if ( sound )
        AudioManager.Instance.SpawnAndPlay( sound, entity.transform, false );

      // Both timers are absolute times: at time 5 with duration 0.8 and stopTime 0.5, horizontal
      // motion stops at 5.5 and control ends at 5.8.
      timer = Time.time + duration;
      stopTimer = Time.time + stopTime;

      if ( particle )
      {
        StartCoroutine( PlayParticle( particleDelay ) );
      }

      StartCoroutine( DoAction() );
    }

    private IEnumerator PlayParticle( float delay )
    {
      yield return new WaitForSeconds( delay );

      var p = ParticleManager.Instance.Spawn( particle, transform.position );
      // The particle uses the facing at spawn time rather than the saved direction. A left-facing
      // entity gets the (180, 0, 180) rotation, and particleInverted swaps the two rotations.
      if ( entity.LastFacedDirection < 0 )
      {
        if ( particleInverted )
        {
          p.transform.eulerAngles = Vector3.zero;
        }
        else
        {
          p.transform.eulerAngles = new Vector3( 180f, 0f, 180f );
        }
      }
      else
      {
        if ( particleInverted )
        {
          p.transform.eulerAngles = new Vector3( 180f, 0f, 180f );
        }
        else
        {
          p.transform.eulerAngles = Vector3.zero;
        }
      }

      p.Play();
    }

    IEnumerator DoAction()
    {
      yield return new WaitForSeconds( startDelay );
      // With facing 1 and distance (3, 2), the velocity becomes (-3, 2).
      entity.Velocity = new Vector2( direction * -1 * distance.x, distance.y );
    }

    public override AnimationState AnimationState
    {
      get
      {
        if ( Time.time > timer )
          return AnimationState.Idle;
        return AnimationState.Backstep;
      }
    }

    public override void DoMove()
    {
      // From stopTime on, horizontal velocity is zeroed on every frame, so the rest of the
      // duration is spent without horizontal motion.
      if ( Time.time > stopTimer )
        entity.SetVelocityX( 0 );

      MoveInX();
      MoveInY();
    }

    protected virtual void MoveInX()
    {
      float drag = 3f;

      // Drag removes 3 * vx * deltaTime per frame, with no ignoreSpeed cutoff; only a sign flip
      // snaps the speed to 0.
      if ( entity.Velocity.x > 0 )
      {
        entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0 );
        if ( entity.Velocity.x < 0f )
          entity.SetVelocityX( 0f );
      }
      else if ( entity.Velocity.x < 0 )
      {
        entity.AddVelocity( -entity.Velocity.x * drag * Time.deltaTime, 0 );
        if ( entity.Velocity.x > 0f )
          entity.SetVelocityX( 0f );
      }

      entity.Translate( entity.Velocity.x * Time.deltaTime, 0, false );
    }

    protected virtual void MoveInY()
    {
      // No gravity is added here, so vertical motion uses whatever velocity the entity already
      // has.
      entity.Translate( 0, entity.Velocity.y * Time.deltaTime, true );
    }

    public override bool WantsControl
    {
      get
      {
        return Time.time < timer;
      }
    }

    public override void OnLoseControl( EntityController forController )
    {
      // Only horizontal velocity is cleared; vertical velocity carries over.
      entity.SetVelocityX( 0 );
    }


    public bool CanStopOtherMovement
    {
      get { return true; }
    }
  }
}
