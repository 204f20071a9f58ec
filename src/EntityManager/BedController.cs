/*
 * Keeps an entity lying in a bed. Sleep records the bed and side, marks the bed as used and moves
 * the sprite to the back sorting layer. While there is no horizontal input, Action snaps the
 * entity to the bed's position. Losing control frees the bed and restores the front layer.
 */
using UnityEngine;

namespace EntityManager
{
  public class BedController : EntityController, ICustomController
  {
    public SpineBridge spineBridge;
    public string frontLayer;
    public string backLayer;

    private Bed currentBed;
    private SideDirection direction;
	private int frontLayerID;
	private int backLayerID;

	/// <summary>
	/// Resolves the layer names to IDs once, for use by SpineBridge.SetSortingLayer.
	/// </summary>
	private void Awake()
	{
		frontLayerID = SortingLayer.NameToID( frontLayer );
		backLayerID = SortingLayer.NameToID( backLayer );
	}

    public bool WantsAction
    {
      get
      {
        // Any horizontal input makes this false.
        return currentBed != null && entity.Input.HorizontalAxisDigital == 0;
      }
    }

    public void Action()
    {
      transform.position = currentBed.transform.position;
    }

    public void Sleep( Bed bed, SideDirection direction )
    {
      currentBed = bed;
      this.direction = direction;
      currentBed.beingUsed = true;
      spineBridge.SetSortingLayer( backLayerID );
    }

    public override void OnLoseControl( EntityController forController )
    {
      // The null check means a second loss of control does nothing to a bed that was already
      // released.
      if ( currentBed )
      {
        currentBed.beingUsed = false;
        currentBed = null;
        spineBridge.SetSortingLayer( frontLayerID );
      }
    }

    public override bool ShouldApplyGravity
    {
      get { return false; }
    }

    public override bool AllowStartConversation
    {
      get { return false; }
    }

    public bool CanStopOtherMovement
    {
      get { return false; }
    }

    public bool IsSleeping
    {
      get
      {
        return currentBed != null;
      }
    }

    public override int FacingDirection
    {
      get
      {
        // Any side other than Right gives 1; Right gives -1.
        if ( direction != SideDirection.Right )
          return 1;
        else
          return -1;
      }
    }

    public override AnimationState AnimationState
    {
      get { return AnimationState.Sleep; }
    }
  }
}
