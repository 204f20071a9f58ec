/*
 * A lightning cloud attack run by a five-phase state machine in Update. It waits startDelay, then
 * follows the player horizontally while bobbing on one side of her, and hovers in place for two
 * seconds. After a 1.1 second windup it strikes the first solid block below it. The strike spawns
 * the lightning visual, shakes the camera, activates the damage hitbox and stops the particle; 0.3
 * seconds later the hitbox is turned off. The side is chosen by comparing the player's x with the
 * entity looked up as "Annukidu", and fields x, y and target carry the chase position from phase
 * to phase.
 */
using UnityEngine;

public class AnnukiduLightningCloud : MonoBehaviour
{
    public float speed;
    public int damage;
    public float startDelay;
    public float attackDelay;
    /// <summary>
    /// Size of the bobbing offset: x is the outer horizontal reach, whose inner edge is fixed at 2
    /// units, and y is the vertical swing above and below the base height.
    /// </summary>
    public Vector2 floatRange;
    public EntityManager.HitBox hitbox;

    public Particle particle;
    public LightningStrike lightning;

    /// <summary>
    /// Current case of the Update switch, 1 through 5; each phase reloads delay as its own
    /// countdown before moving on.
    /// </summary>
    private int phase = 1;
    private EntityManager.Entity player;
    private float delay;
    /// <summary>
    /// -1 places the target on the left of the player and 1 on the right; it defaults to 1 when the
    /// "Annukidu" entity is not found.
    /// </summary>
    private float direction = 1;
    /// <summary>
    /// Base height, fixed in Start two units above the spawn point; only the oscillation moves the
    /// target up and down around it.
    /// </summary>
    private float y;

    /// <summary>
    /// Smoothed copy of the player's x, used as the horizontal anchor the oscillation is added to.
    /// </summary>
    private float x;
    private float xVelocity;
    private float xPingPong;
    private float yPingPong;

    private Vector2 posVelocity;

    /// <summary>
    /// Drives both ping-pong oscillations; Start gives it a random offset of 0 to 3 seconds, so
    /// each cloud begins at a different point of its bob.
    /// </summary>
    private float timer;
    private float currentSpeed;

    private Vector2 target;

    private EntityManager.Entity annukidu;

	// Start is called before the first frame update
	void Start()
	{
        player = GameManager.Instance.player.Entity;

        annukidu = GameManager.Instance.GetEntity("Annukidu");
        if (annukidu != null && player.transform.position.x < annukidu.transform.position.x)
        {
            direction = -1;
        }
        else
            direction = 1;


        delay = startDelay;
        y = transform.position.y + 2;

        timer = Random.value * 3;

        currentSpeed = 2;
    }

	// Update is called once per frame
	void Update()
	{
        switch (phase)
        {
            case 1: // aparicion inicial

                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    phase = 2;
                    delay = attackDelay;

                    // The anchor starts at the player's current x, so the SmoothDamp in phase 2
                    // does not begin with a jump from zero.
                    x = player.transform.position.x;
                }
                break;
            case 2: // Persecución de la jugadora


                if (annukidu != null && player.transform.position.x < annukidu.transform.position.x)
                {
                    direction = -1;
                }
                else
                    direction = 1;

                currentSpeed = Mathf.Min(currentSpeed + Time.deltaTime, speed);

                timer += Time.deltaTime;
                // The rates 0.4 and 0.7 give periods of 5 and about 2.86 seconds, so horizontal
                // and vertical sway drift out of step, and SmoothStep eases each end. Example: at
                // timer 1.25, PingPong(0.5, 1) is 0.5 and SmoothStep keeps it at 0.5, the
                // midpoint.
                xPingPong = Mathf.SmoothStep(0, 1, Mathf.PingPong(timer * 0.4f, 1));
                yPingPong = Mathf.SmoothStep(0, 1, Mathf.PingPong(timer * 0.7f, 1));

                Vector2 oscilation;
                // On the left the x offset runs from -floatRange.x to -2, and on the right from 2
                // to floatRange.x, so the target stays at least 2 units to the side of the anchor.
                // Example: with floatRange.x = 5 and xPingPong 0.5, the right-side offset is
                // Lerp(2, 5, 0.5) = 3.5.
                if (direction < 0)
                {
                    oscilation = new Vector2(Mathf.Lerp(-floatRange.x, -2, xPingPong), Mathf.Lerp(-floatRange.y, floatRange.y, yPingPong));
                }
                else
                {
                    oscilation = new Vector2(Mathf.Lerp(2, floatRange.x, xPingPong), Mathf.Lerp(-floatRange.y, floatRange.y, yPingPong));
                }

                // A smooth time of one frame's deltaTime makes the anchor track the player almost
                // at once, limited only by the max speed of speed.
                x = Mathf.SmoothDamp(x, player.transform.position.x, ref xVelocity, Time.deltaTime, speed);

                target = new Vector2(x + oscilation.x, y + oscilation.y);
                // The cloud itself eases toward target with a one second smooth time, so it trails
                // behind the moving target.
                transform.position = Vector2.SmoothDamp(transform.position, target, ref posVelocity, 1, speed);

                // attackDelay counts down during the chase; when it runs out, target is frozen at
                // its last value.
                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    phase = 3;
                    delay = 2;
                }
                break;
            case 3: // Vuelve a dar vueltas en lugar

                if (annukidu != null && player.transform.position.x < annukidu.transform.position.x)
                {
                    direction = -1;
                }
                else
                    direction = 1;

                // target is no longer recomputed in this phase, so the cloud settles onto the last
                // chase point during the two second hover.
                transform.position = Vector2.SmoothDamp(transform.position, target, ref posVelocity, 1, speed);

                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    phase = 4;
                    delay = 1.1f;
                }
                break;
            case 4: // Lance de rayo

                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    // Calculamos el suelo de abajo
                    Vector2i floorPos = Region.Instance.GetPlanetPosition(transform.position);
                    BlockID id = BlockID.None;

                    // Walks down one block at a time from the cloud until it hits a non-air block;
                    // this loop ends at a solid block below, or at the region's bottom row.
                    do
                    {
                        // Decrementing before the first read means the cell holding the cloud
                        // itself is never tested.
                        floorPos.y--;
                        id = Region.Instance.GetBlock(floorPos, false);
                    }
                    while (id == BlockID.None && floorPos.y > 0);

                    // Steps back up to the last empty cell, so the strike ends on top of the solid
                    // block rather than inside it. Starting above row 1 with only air below, the
                    // walk stops at row 0 and the strike ends at row 1.
                    floorPos.y++;

                    Vector3 floor = Region.Instance.GetWorldCoordinates(floorPos);

                    // The bolt runs from the cloud's current position down to the floor point
                    // found above.
                    lightning.SpawnLightning(transform.position, floor);

                    GameManager.Instance.CamTrack.ShakeBigFootstep(0);

                    // poner hitbox
                    hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Electrical, null, HitPower.Strong, null));

                    particle.Stop();

                    // The hitbox stays armed through the 0.3 seconds of phase 5; that is the
                    // window in which the strike deals damage.
                    phase = 5;
                    delay = 0.3f;
                }
                break;
            case 5: // desaparecer
                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    // Closes the damage window that was opened when the bolt was spawned in phase
                    // 4.
                    hitbox.Deactivate();
                    particle.Despawn(5);
                }
                break;
        }

	}
}
