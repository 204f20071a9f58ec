using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
  /// <summary>
  /// Base for inputs that can walk an entity along a pathfinder route, stepping the route every 0.1
  /// s in a coroutine.
  /// </summary>
  public abstract class BaseInput : MonoBehaviour
  {
    public delegate void EndActionDelegate( BaseInput input );

    [HideInInspector]
    public Entity entity;
    /// <summary>
    /// Grid nodes; index 0 is the start, so following begins at pathIndex 1.
    /// </summary>
    protected List<Vector2i> path;

    public Vector2 maxPositionError;

    // How long the character should try to jump, since the character might be
    // idle and waiting for the ground to crumble to pass.
    protected float jumpTime;
    // How much longer should the controller try to jump.
    protected float newJumpTime;
    // How long does the jump command takes to produce the jump effect.
    protected float jumpDelay;
    // If the last jump didn't work... try it harder.
    protected bool lastJump;
    // Number of times a jump should be recovered before giving up.
    protected int jumpRecover;

    // If the entity doesn't get to the next node in a time, reset the path...
    protected float stuckTime;
    public float maxStuckTime = 2.0f;

    protected Vector3 oldPosition;
    protected Vector3 lastTargetPosition;

    // Current pathIndex of the path.
    protected int pathIndex = 1;

    // Current destination position.
    protected Vector2 prevDest;
    protected Vector2 currentDest;
    protected Vector2 nextDest;

    protected bool destOnGround;
    protected bool reachedX;
    protected bool reachedY;

    protected bool run;
    protected bool sprint;

    PathFinderRequest pathfind;

    public abstract float HorizontalAxis { get; }
    public abstract int HorizontalAxisDigital { get; }
    public abstract float VerticalAxis { get; }
    public abstract int VerticalAxisDigital { get; }
    public abstract bool MainHandButton { get; }
    public abstract bool MainHandButtonDown { get; }
    public abstract bool SecondaryHandButton { get; }

    public abstract bool RunAsDefault { get; set; }

    public event EndActionDelegate EndAction;

    protected PathFinderRequest Pathfind
    {
      get
      {
        // Created lazily and reused for every walk.
        if ( null == pathfind )
        {
          pathfind = new PathFinderRequest();
        }

        return pathfind;
      }
    }

    public abstract bool GetKey( string key );
    public abstract bool GetKeyDown( string key );
    public abstract bool GetKeyUp( string key );
    protected abstract void ResetInputs();
    protected abstract void FollowPath( float delay );

    public virtual void Init( Entity entity )
    {
      this.entity = entity;
    }

    public virtual bool RunButton
    {
      get { return run; }
    }

    public virtual bool SprintButton
    {
      get { return sprint; }
    }

    public virtual void WalkTo( Vector2i pos, bool run )
    {
      this.run = run;

      // Cancels any walk in progress before the new one starts; a Stopped entity does not start
      // walking.
      StopAllCoroutines();
      if ( entity.CurrentState != Entity.State.Stopped )
        StartCoroutine( DoWalkTo( pos ) );
    }


    protected virtual IEnumerator DoWalkTo( Vector2i pos )
    {
      entity.CurrentState = Entity.State.Acting;

      Vector2i start = entity.GetStartCoordinates();

      Pathfind.DoRequest( start, pos, entity.Width, entity.Height, entity.JumpHeight, true, true, true );

      while ( !Pathfind.isDone )
      {
        yield return new WaitForSeconds( 0.1f );
      }

      path = Pathfind.path;

      // No route found: the state is restored and EndAction still fires, so listeners always get
      // an end event.
      if ( null == path )
      {
        entity.CurrentState = Entity.State.Normal;
        if ( this.EndAction != null )
        {
          this.EndAction( this );
        }

        yield break;
      }

      pathIndex = 1;
      stuckTime = 0;
      jumpRecover = 0;
      newJumpTime = GetJumpTime( false );

      while ( true )
      {
        ResetInputs();
        FollowPath( 0.1f );

        // FollowPath ends the walk by setting path to null; being stuck for maxStuckTime also ends
        // it.
        if ( null == path || stuckTime >= maxStuckTime )
        {
          if ( entity.CurrentState != Entity.State.Stopped )
            entity.CurrentState = Entity.State.Normal;
          break;
        }

        yield return new WaitForSeconds( 0.1f );

        // Checked after the wait, so a stop during the wait ends the walk before the next step.
        if ( entity.CurrentState == Entity.State.Stopped )
        {
          break;
        }
      }

      ResetInputs();
      if ( this.EndAction != null )
      {
        this.EndAction( this );
      }
    }

    void OnDisable()
    {
      // Disabling the component also fires EndAction.
      CancelWalk();
    }

    public virtual void CancelWalk()
    {
      StopAllCoroutines();
      // Stopped and Waiting states are left as they are; anything else returns to Normal.
      if ( entity != null && entity.CurrentState != Entity.State.Stopped && entity.CurrentState != Entity.State.Waiting )
        entity.CurrentState = Entity.State.Normal;

      if ( this.EndAction != null )
      {
        this.EndAction( this );
      }
    }

    protected virtual float GetJumpTime( bool ignoreGround = false )
    {
      // Returns 0 past the last node, so callers never index outside the path.
      if ( pathIndex >= path.Count )
        return 0.0f;

      // If we are going underwater, calculate a jumpTime for descending based on deepness 
      ChunkBlock chunkBlock = Region.Instance.GetChunkBlock( path[pathIndex].x, path[pathIndex].y );
      LiquidBlock liquidType = Region.Instance.GetLiquid( chunkBlock.chunk, chunkBlock.x, chunkBlock.y );

      if ( entity.SwimController != null && entity.SwimController.GetDeepness() >= LiquidDeepness.Chest )
      {
        // Get the current deepness from the current node in the path to the entity.
        int currentdeepness = path[pathIndex].y - Region.Instance.GetPlanetPosition( transform.position - entity.Difference ).y + 1;

        // A target at or below the entity needs no swim stroke.
        if ( currentdeepness <= 0 )
          return 0.0f;

        switch ( currentdeepness )
        {
          case 1:
            return 0.01f;
          case 2:
            return 0.01f;
          case 3:
            //Third point of water, time to start swimming
            return 0.1f;
          case 4:
            return 0.1f;
          case 5:
            return 0.15f;
          case 6:
            // Velocity on entering water is too high so rebound
            return 0.3f;
          default:
            return 0.4f;
        }
      }

      // If the path is going up, calculate a jump duration based on how many nodes there are
      // to the upper node before entering a ground block.

      // Also, if the current node is ontop of a ground block, we may not need to jump at all,
      // this can be up to a height of two, since we are checking the block below it, and two is the
      // jump height of the entitys.
      if ( path[pathIndex].y > path[pathIndex - 1].y )
      {
        bool isGround = true;

        if ( !IsNodeAboveGround( pathIndex ) )
          isGround = false;

        int i = pathIndex;
        // Walks forward over nodes that keep rising and have no ground or platform beneath them,
        // with a horizontal jump of more than 3 allowed only within the first two steps.
        while ( i + 1 < path.Count &&
          path[i + 1].y > path[i].y &&
          ( i == pathIndex || !Region.Instance.IsGround( path[i].x, path[i].y - 1 ) ) &&
          ( i - pathIndex <= 2 || Mathf.Abs( path[i + 1].x - path[i].x ) <= 3 ) &&
          ( i == pathIndex || !Region.Instance.IsPlatform( path[i].x, path[i].y - 1 ) ) )
        {
          ++i;
        }

        int nodes = path[i].y - Region.Instance.GetPlanetPosition( transform.position - entity.Difference ).y + 1;

        // Jumps only from the ground, and only when the node has no ground under it unless
        // ignoreGround is set; heights 1–2 get a tap and 7 or more the longest press of 0.4 s.
        if ( nodes > 0 && entity.Grounded && ( !isGround || ignoreGround ) )
        {
          switch ( nodes )
          {
            case 1:
              return 0.01f;
            case 2:
              return 0.01f;
            case 3:
              return 0.1f;
            case 4:
              return 0.1f;
            case 5:
              return 0.15f;
            case 6:
              return 0.3f;
            default:
              return 0.4f;
          }
        }
      }
      return 0.0f;
    }

    public virtual bool IsNodeAboveGround( int nodeIndex )
    {
      bool grounded = false;

      // Check for all the blockheight below the current node.
      for ( int x = 0; x < entity.Width; ++x )
      {
        if ( Region.Instance.IsGround( path[nodeIndex].x + x, path[nodeIndex].y - 1 ) )
        {
          grounded = true;
          break;
        }
      }

      return grounded;
    }

    public void GetContext( out Vector2 prevDest, out Vector2 currentDest, out Vector2 nextDest, out bool destOnGround, out bool reachedX, out bool reachedY )
    {
      // Requires pathIndex of at least 1 and a non-null path.
      prevDest = Region.Instance.GetWorldCoordinates( path[pathIndex - 1] );
      try
      {
        currentDest = Region.Instance.GetWorldCoordinates( path[pathIndex] );
      }
      catch ( ArgumentOutOfRangeException )
      {
        Debug.LogError( "Out of range pathindex: " + pathIndex + " count: " + path.Count );
        throw new ArgumentOutOfRangeException();
      }

      // At the last node, nextDest repeats currentDest.
      if ( path.Count > pathIndex + 1 )
        nextDest = Region.Instance.GetWorldCoordinates( path[pathIndex + 1] );
      else
        nextDest = currentDest;

      destOnGround = false;
      int y = path[pathIndex].y - 1;
      for ( int x = path[pathIndex].x; x < path[pathIndex].x + entity.Width; ++x )
      {
        if ( Region.Instance.IsGround( x, y ) )
        {
          destOnGround = true;
          break;
        }
      }

      var entityPos = ( Vector2 ) ( transform.position - entity.Difference );

      reachedX = ReachedNodeOnXAxis( entityPos, prevDest, currentDest );
      reachedY = ReachedNodeOnYAxis( entityPos, prevDest, currentDest, destOnGround );
    }

    public bool ReachedNodeOnXAxis( Vector2 entityPos, Vector2 prevDest, Vector2 currentDest )
    {
      // Reached when at or past the target in the direction of travel from prevDest; also within
      // maxPositionError.x past it.
      if ( ( ( prevDest.x <= currentDest.x && entityPos.x >= currentDest.x ) ||
            ( prevDest.x >= currentDest.x && entityPos.x <= currentDest.x ) ) )
        return true;
      else
        return ( ( entityPos.x - currentDest.x >= 0 ) && ( entityPos.x - currentDest.x <= maxPositionError.x ) );
    }

    public bool ReachedNodeOnYAxis( Vector2 entityPos, Vector2 prevDest, Vector2 currentDest, bool destOnGround )
    {
      // A node standing on ground counts only once the entity has landed.
      if ( destOnGround && !entity.Grounded )
        return false;

      if ( ( ( prevDest.y <= currentDest.y && entityPos.y >= currentDest.y ) ||
            ( prevDest.y >= currentDest.y && entityPos.y <= currentDest.y ) ) )
        return true;
      else
        return ( Mathf.Abs( entityPos.y - currentDest.y ) <= maxPositionError.y );
    }
  }
}
