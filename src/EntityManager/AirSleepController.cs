/*
 * Shows the sleep animation while the Sleeping key is held, with no facing direction and gravity
 * off. Action does nothing, and the controller never stops other movement.
 */
using UnityEngine;

namespace EntityManager
{
  public class AirSleepController : EntityController, ICustomController
  {
    public bool WantsAction
    {
      get
      {
        return entity.Input.GetKey( "Sleeping" );
      }
    }

    public void Action()
    {
    }

    public bool CanStopOtherMovement
    {
      get { return false; }
    }

    public override AnimationState AnimationState
    {
      get { return AnimationState.Sleep; }
    }

    public override int FacingDirection
    {
      get { return 0; }
    }


    public override bool ShouldApplyGravity
    {
      get { return false; }
    }
  }
}
