/*
 * Moves an orthographic camera every frame. It either follows an entity (the player unless another
 * target is set) or glides toward a fixed world point set by MoveTo. Both modes build an aim point
 * that leads the tracked entity by its facing and velocity. They apply per-axis hysteresis so
 * small drifts are ignored, push the aim out of cameraCollision geometry with four raycasts,
 * smooth-damp toward it and clamp x to the region's horizontal limits. After a zoom change,
 * collision corrections snap the camera directly for a short window. The shake helpers pass fixed
 * or distance-scaled values to the parent CameraShaker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class CameraTrack : MonoBehaviour
{
	public OrthographicZoom zoom;

    /// <summary>
    /// deadZone and followMargin together form per-axis hysteresis. Following starts once the
    /// offset reaches followMargin and stops only when it drops to deadZone or below, so the margin
    /// should stay larger than the dead zone.
    /// </summary>
    [Tooltip("Distance the camera stops following")] 
    public Vector2 deadZone = new Vector2(0.1f, 0.1f);
    [Tooltip("Minimum distance to start follow, but will only stop follow when reach dead zone")] 
    public Vector2 followMargin = new Vector2(0.5f, 2.5f);
    /// <summary>
    /// offset.x is how far ahead of the target, in its facing direction, the camera aims; offset.y
    /// lifts the aim above the target.
    /// </summary>
    [Tooltip("How smoothly the camera catches up with the player movement in the y axis")]
    public Vector2 offset = new Vector2(2f, 1.5f);
    /// <summary>
    /// Each frame the current z eases toward cameraZ at a rate scaled by cameraZSpeed, so writing a
    /// new cameraZ zooms gradually.
    /// </summary>
    public float cameraZ = - 10f;
    public float cameraZSpeed = 2f;
    public float smoothTime = 1f;
    public float maxSpeed = 100f;
    public EZCameraShake.CameraShaker shaker;
    [Range(0f,0.5f)]public float cameraColliderSize = 0.4f;
    public float defaultShakeTime = 0.4f;
    public float defaultShakeAmount = 0.7f;
    public float collisionVelocity = 0.8f;

    /// <summary>
    /// Only the x components of these limits are set and read; Start fixes minPos.x at 20 and
    /// derives maxPos.x from the region width.
    /// </summary>
    private Vector2 minPos;
    private Vector2 maxPos;
    /// <summary>
    /// This follow state persists across frames and is shared by both tracking modes, so switching
    /// modes keeps whatever axis was already following.
    /// </summary>
    private bool xFollowing;
    private bool yFollowing;
    /// <summary>
    /// When set, Update runs TrackPosition instead of TrackTarget, and GetXTarget/GetYTarget return
    /// movingPos instead of an entity position.
    /// </summary>
    bool movingCam = false;
    Vector2 movingPos;
    public LayerMask cameraCollision;
    Vector3 velocity;
    int currentDirection;
    float camZoneYAdd = 0;
    /// <summary>
    /// Reading adds offset.y to the extra amount, but writing stores only the extra. For example,
    /// with offset.y 1.5, setting 1 reads back as 2.5.
    /// </summary>
    public float YAdditional { get { return offset.y + camZoneYAdd; } set { camZoneYAdd = value; } }
    EntityManager.Entity player;
	Camera cam;

	/// <summary>
	/// Until Time.time passes this value, CalculateCollision writes its corrections straight into
	/// the transform. The window is 0.5 s after Start and 1 s after each zoom change.
	/// </summary>
	private float zoomChangedTimer; 

    EntityManager.Entity target = null;
    /// <summary>
    /// Falls back to the player whenever no explicit target is stored, so assigning null returns
    /// the camera to the player.
    /// </summary>
    public EntityManager.Entity Target { get { return target != null ? target : player; } set { target = value; } }
    /// <summary>
    /// Fixed five-slot buffers let RaycastNonAlloc avoid allocating every frame; only the nearest
    /// hit at index 0 is ever read.
    /// </summary>
    RaycastHit2D[] downResults = new RaycastHit2D[5];
    RaycastHit2D[] topResults = new RaycastHit2D[5];
    RaycastHit2D[] leftResults = new RaycastHit2D[5];
    RaycastHit2D[] rightResults = new RaycastHit2D[5];

    void Start()
    {
		zoomChangedTimer = Time.time + 0.5f;
        cam = GetComponent<Camera>();
		cam.transparencySortMode = TransparencySortMode.Orthographic;
        currentDirection = 1;
        velocity = Vector3.zero;
        minPos.x = 20;
        // For example, a region width of 232 gives (232 - 32) * 0.5 - 4 = 96.
        maxPos.x = ((Region.Instance.width - 32) * 0.5f) - 4f;
        player = GameManager.Instance.player.Entity;
		zoom.ZoomChanged += OnZoomChanged;
		// Tracking writes localPosition, so offsets the shaker applies to this parent transform
		// add on top of the follow position.
		transform.SetParent(shaker.transform);
    }

    private void Update()
    {
        if (movingCam)
        {
            TrackPosition();
        }
        else
        {
            TrackTarget();
        }
    }
	private void OnZoomChanged()
	{
		zoomChangedTimer = Time.time + 1;
	}
    /// <summary>
    /// Converts region grid coordinates to a world point. The speed cap passed here stays in the
    /// maxSpeed field after FreeCam or SetTarget.
    /// </summary>
    public void MoveTo(Vector2i pos, float maxSpeed)
    {
        this.maxSpeed = maxSpeed;
        movingCam = true;
        movingPos = Region.Instance.GetWorldCoordinates(pos.x,pos.y);
    }
    public void FreeCam()
    {
        movingCam = false;
        Target = null;
    }

    public void SetTarget(string targetID)
    {
        movingCam = false;
        // If GetEntity returns null, the Target getter falls back to the player.
        Target = GameManager.Instance.GetEntity(targetID);
    }
    public void ShakeGreatWeapon()
    {
        shaker.ShakeOnce(2f, 20f, 0f, 0.4f);
    }

    public void ShakeWeakHurt()
    {
        shaker.ShakeOnce(1.5f, 20f, 0f, 0.4f);
    }

    public void ShakeStrongHurt()
    {
        shaker.ShakeOnce(3f, 20f, 0f, 1f);
    }

    public void ShakeBigFootstep(float distance)
    {
        // Strength is one minus the distance normalized over 0..50. It scales the magnitude into
        // 0..3 and the roughness into 0..8, and the shake fades out over 0.6 s.
        float strength = 1 - Utils.Normalize(distance, 0, 50);
        shaker.ShakeOnce(Utils.Denormalize(strength, 0,3), Utils.Denormalize(strength, 0, 8), 0f, 0.6f);
    }

    public void ShakeStomp(float distance)
    {
        float strength = 1 - Utils.Normalize(distance, 0, 50);
        shaker.ShakeOnce(Utils.Denormalize(strength, 0, 8), Utils.Denormalize(strength, 0, 14), 0f, 1.5f);
    }

    public void ShakeAction()
    {
        shaker.ShakeOnce(8f, 14f, 0f, 1.5f);
    }

    //References the EZCameraShake function to shake the screen

    public void Earthquake(float magnitude, float roughness, float time, float fadeIn = 3f,float fadeOut = 1f)
    {
        StartCoroutine(DoEarthquake(magnitude, roughness, time, fadeIn, fadeOut));
    }

    /// <summary>
    /// Waits time minus fadeOut before fading, so the shake ends about time seconds after it
    /// starts. For example, time 5 with fadeOut 1 begins the fade at 4 s and ends it at 5 s.
    /// </summary>
    IEnumerator DoEarthquake(float magnitude, float roughness, float time, float fadeIn,float fadeOut)
    {
        var shakeInstance = shaker.StartShake(magnitude, roughness, fadeIn);
        yield return new WaitForSeconds(time - fadeOut);
        shakeInstance.StartFadeOut(fadeOut);
    }

    public void SetToPlayerPosition()
    {
        Vector3 playerPos = GameManager.Instance.player.transform.position;
        transform.localPosition = new Vector3(playerPos.x, playerPos.y + YAdditional, transform.localPosition.z);
        currentDirection = 1;
        // Clearing the x and y velocity stops SmoothDamp from carrying the old momentum past the
        // snapped position; z is left untouched.
        velocity = new Vector3(0, 0, velocity.z);
    }

    public void SetToPlayerPosition(int frames)
    {
        StartCoroutine(DoSetToPlayerPosition(frames));
    }

    IEnumerator DoSetToPlayerPosition(int frames)
    {
        // With frames at 0 the loop never yields, so the snap runs inside the StartCoroutine call
        // itself.
        for (int i = 0; i < frames; i++)
        {
            yield return null;
        }

        SetToPlayerPosition();
    }


    public void GoImmediate()
    {
        // Teleports to the collision-corrected aim at cameraZ, skipping hysteresis and smoothing.
        // The SmoothDamp velocity is not reset here.
        Vector3 target = CalculateCollision(new Vector3(GetXTarget(),GetYTarget(), cameraZ));

        //screen bounds
        float camHalfWidth = cam.ViewportToWorldPoint(new Vector3(1, 0, -1 * transform.localPosition.z)).x - cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -1 * transform.localPosition.z)).x;
        // The half width is the world x at the right viewport edge minus the x at the centre, at
        // the current depth. Clamping by it keeps both view edges inside [minPos.x, maxPos.x].
        target.x = Mathf.Clamp(target.x, minPos.x + camHalfWidth, maxPos.x - camHalfWidth);
        transform.localPosition = target;
    }
    //Move towards target with a smooth damp effect
    private void TrackTarget()
    {
        // The lead direction comes from the player even when Target is another entity.
        currentDirection = GameManager.Instance.player.Entity.LastFacedDirection;

        float newZ = transform.localPosition.z;
        //Zoom interpolation
        if (newZ != cameraZ)
        {
            // The blend factor corrects for frame rate. At dt 0.016 and cameraZSpeed 2 it is about
            // (1 - e^-0.016) * 2 ≈ 0.032 of the remaining gap per frame.
            newZ = Mathf.Lerp(newZ, cameraZ, (1 - Mathf.Exp(-1f * Time.deltaTime)) * cameraZSpeed);
        }
        
        //With collision calculation
        Vector3 target = CalculateCollision(new Vector3(GetXTarget(), GetYTarget(), newZ));
        
        //Dead zone calculation
        Vector2 deltaPos = new Vector2(Mathf.Abs(transform.localPosition.x - target.x), Mathf.Abs(transform.localPosition.y - target.y));

        // Example with followMargin.x 0.5 and deadZone.x 0.1: while idle, an offset of 0.3 holds
        // x. An offset of 0.6 starts following, which continues until the offset is 0.1 or less;
        // that frame holds x and stops.
        if (!xFollowing)
        {
            if (deltaPos.x >= followMargin.x)
            {
                xFollowing = true;
            }
            else
            {
                target.x = transform.localPosition.x;
            }
        }
        else if (xFollowing && deltaPos.x <= deadZone.x)
        {
            target.x = transform.localPosition.x;
            xFollowing = false;
        }

        if (!yFollowing)
        {
            if (deltaPos.y >= followMargin.y)
            {
                yFollowing = true;
            }
            else
            {
                target.y = transform.localPosition.y;
            }
        }
        else if (yFollowing && deltaPos.y <= deadZone.y)
        {
            target.y = transform.localPosition.y;
            yFollowing = false;
        }

        // This call has no speed cap, unlike TrackPosition, which passes maxSpeed.
        Vector3 newTargetPos = Vector3.SmoothDamp(transform.localPosition, target, ref velocity, smoothTime);

        //screen bounds
        float camHalfWidth = cam.ViewportToWorldPoint(new Vector3(1, 0, -1 * transform.localPosition.z)).x - cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -1 * transform.localPosition.z)).x;
        newTargetPos.x = Mathf.Clamp(newTargetPos.x, minPos.x + camHalfWidth, maxPos.x - camHalfWidth);

        transform.localPosition = newTargetPos;


    }
    //Move towards target with a smooth damp effect
    void TrackPosition()
    {
        float newZ = transform.localPosition.z;
        //Zoom interpolation
        if (newZ != cameraZ)
        {
            newZ = Mathf.Lerp(newZ, cameraZ, (1 - Mathf.Exp(-1f * Time.deltaTime)) * cameraZSpeed);
        }

        // Here collision is applied after the hysteresis step, unlike TrackTarget, so a target
        // pushed out of geometry is not held back again by the dead zone.
        Vector3 target = new Vector3(GetXTarget(), GetYTarget(), newZ);


        //Dead zone calculation
        Vector2 deltaPos = new Vector2(Mathf.Abs(transform.localPosition.x - target.x), Mathf.Abs(transform.localPosition.y - target.y));

        if (!xFollowing)
        {
            if (deltaPos.x >= followMargin.x)
            {
                xFollowing = true;
            }
            else
            {
                target.x = transform.localPosition.x;
            }
        }
        else if (xFollowing && deltaPos.x <= deadZone.x) 
        {
            target.x = transform.localPosition.x;
            xFollowing = false;
        }

        if (!yFollowing)
        {
            if (deltaPos.y >= followMargin.y)
            {
                yFollowing = true;
            }
            else
            {
                target.y = transform.localPosition.y;
            }
        }
        else if (yFollowing && deltaPos.y <= deadZone.y)
        {
            target.y = transform.localPosition.y;
           yFollowing = false;
        }

        target = CalculateCollision(target);

        Vector3 newTargetPos = Vector3.SmoothDamp(transform.localPosition, target, ref velocity, smoothTime, maxSpeed);

        //screen bounds
        float camHalfWidth = cam.ViewportToWorldPoint(new Vector3(1, 0, -1 * transform.localPosition.z)).x - cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -1 * transform.localPosition.z)).x;

        newTargetPos.x = Mathf.Clamp(newTargetPos.x, minPos.x + camHalfWidth, maxPos.x - camHalfWidth);
        transform.localPosition = newTargetPos;
    }
    

    float GetXTarget()
    {
        // Example: offset.x 2, velocity.x 5 and facing 1 give an aim 2 + 1 = 3 units to the right
        // of the target.
        if (movingCam)
            return movingPos.x;
        else
            return Target.transform.localPosition.x + (offset.x + Mathf.Abs(Target.Velocity.x * 0.2f)) * (currentDirection);
    }
    float GetYTarget()
    {
        // Only rising slower than 2, or falling, adds a lead. Falling at -10 lowers the aim by
        // 1.3, while rising at 3 adds nothing.
        if (movingCam)
            return movingPos.y;
        else
            return Target.transform.localPosition.y + YAdditional + (Target.Velocity.y < 2 ? Target.Velocity.y * 0.13f : 0);
    }

    Vector3 CalculateCollision(Vector3 target)
    {

        // The half extents come from the camera's present view, not the target depth, so while
        // zoom is easing the rays use the current view size.
        Bounds camBounds = cam.OrthographicBounds();
        float camHalfHeight = Mathf.Abs(cam.transform.localPosition.y - camBounds.min.y);
        float camHalfWidth = Mathf.Abs(camBounds.max.x - cam.transform.localPosition.x);
        // The Vector3 origin converts to a Vector2 here, so the ray starts at the target's x and y
        // and ignores its z.
        int downCount = Physics2D.RaycastNonAlloc(target, Vector2.down, downResults, camHalfHeight, cameraCollision.value);
        int topCount = Physics2D.RaycastNonAlloc(target, Vector2.up, topResults, camHalfHeight, cameraCollision.value);
        int leftCount = Physics2D.RaycastNonAlloc(target, Vector2.left, leftResults, camHalfWidth, cameraCollision.value);
        int rightCount = Physics2D.RaycastNonAlloc(target, Vector2.right, rightResults, camHalfWidth, cameraCollision.value);

        //Vertical
        if (downCount > 0 && topCount > 0)
        {
            // If both rays hit the same collider, the target sits inside or between parts of one
            // body. The current position is returned, and the horizontal check is skipped.
            if (downResults[0].collider == topResults[0].collider)
            {
                target = transform.localPosition;
                return target;
            }

            // Centres between floor and ceiling; for example, a down hit at y 2 and an up hit at y
            // 10 give y 6.
            target.y = downResults[0].point.y + (topResults[0].point.y - downResults[0].point.y) / 2;
            if(zoomChangedTimer > Time.time)
				transform.localPosition = target;
        }
        else if (downCount > 0) 
        {
            // Sits half a view above the floor; for example, a hit at y 3 with a half height of 5
            // gives y 8.
            target.y = downResults[0].point.y + camHalfHeight;
			if (zoomChangedTimer > Time.time)
			{
				Vector3 prevPos = transform.localPosition;
				prevPos.y = target.y;
				transform.localPosition = prevPos;
			}
        }
        else if (topCount > 0) 
        {
            target.y = topResults[0].point.y - camHalfHeight;
			if (zoomChangedTimer > Time.time)
			{
				Vector3 prevPos = transform.localPosition;
				prevPos.y = target.y;
				transform.localPosition = prevPos;
			}
		}

        //Horizontal
        if (leftCount > 0 && rightCount > 0)
        {
            if (leftResults[0].collider == rightResults[0].collider)
            {
                target = transform.localPosition;
                return target;
            }

            target.x = leftResults[0].point.x + (rightResults[0].point.x - leftResults[0].point.x) / 2;
			if (zoomChangedTimer > Time.time)
				transform.localPosition = target;
		}
        else if (leftCount > 0)
        {
            target.x = leftResults[0].point.x + camHalfWidth;
            // The direct snap happens only when the camera is on the wall's side of the corrected
            // x, so it pushes the camera out but never pulls it inward.
            if(zoomChangedTimer > Time.time && transform.localPosition.x < target.x)
			{
				Vector3 prevPos = transform.localPosition;
				prevPos.x = target.x;
				transform.localPosition = prevPos;
			}
        }
        else if (rightCount > 0)
        {
            target.x = rightResults[0].point.x - camHalfWidth;
			if (zoomChangedTimer > Time.time && transform.localPosition.x > target.x)
			{
				Vector3 prevPos = transform.localPosition;
				prevPos.x = target.x;
				transform.localPosition = prevPos;
			}
		}
        // This returns the corrected aim; callers still apply smoothing and the x clamp.
        return target;
    }

}
