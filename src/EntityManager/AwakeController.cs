/*
 * Plays a wake-up animation when WakingUp is held. Action sets the timer to animationTime ahead
 * and starts a coroutine that plays the scream after screamDelay. Control and total control are
 * held until the timer expires, and losing control cancels a scream that has not played yet.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager
{
  public class AwakeController : EntityController, ICustomController
  {
    public float animationTime;
    public SFX screamSound;
    public float screamDelay;
    float timer;

    public bool WantsAction
    {
      get
      {
        return entity.Input.GetKey( "WakingUp" );
      }
    }

    public bool CanStopOtherMovement
    {
      get { return true; }
    }


    public void Action()
    {
      timer = Time.time + animationTime;
      StartCoroutine( PlayScream() );
    }

    public override bool WantsControl
    {
      get
      {
        // timer starts at 0, so control is not wanted before the first Action.
        return timer > Time.time;
      }
    }

    public override bool WantsTotalControl
    {
      get
      {
        return WantsControl;
      }
    }

    public override AnimationState AnimationState
    {
      get { return AnimationState.Preparation; }
    }

    public override bool ShouldApplyGravity
    {
      get { return false; }
    }

    public override void OnLoseControl( EntityController forController )
    {
      // Stops PlayScream, so no scream plays once another controller has control.
      StopAllCoroutines();
    }

    IEnumerator PlayScream()
    {
      yield return new WaitForSeconds( screamDelay );
      AudioManager.Instance.SpawnAndPlay( screamSound, gameObject.transform.position, false );
    }
  }
}
