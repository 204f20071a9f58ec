/// <summary>
/// Moves the object forward along its local +x axis every frame at speed. Once noFollowTime has
/// counted down, it also turns each frame toward its target: the player's targetable position when
/// targetIsPlayer is set, otherwise the target transform. Stop ends the movement and stops the
/// particle emission.
/// </summary>
public class SeekTarget : UnityEngine.MonoBehaviour {
    public UnityEngine.Transform target;
    public UnityEngine.ParticleSystem particles;
    public bool targetIsPlayer;
    public float speed;
    public float rotationSpeed;
    public float noFollowTime;

    private bool stopped;
    private float noFollowTimer;

    private UnityEngine.Vector3 Target {
        get {
            if (targetIsPlayer) {
                UnityEngine.Vector3 targetPos = GameManager.Instance.player.Entity.TargetablePosition;
                return targetPos;
            }

            return target.position;
        }
    }

    void Start() {
        noFollowTimer = noFollowTime;
    }

    void Update() {
        if (!stopped) {
            // Translate works in local space by default, so the object travels in whatever
            // direction it currently faces.
            transform.Translate(UnityEngine.Vector3.right * UnityEngine.Time.deltaTime * speed);

            // Steering starts only when the timer equals exactly 0. With noFollowTime set to 0, it
            // steers from the first frame.
            if (noFollowTimer == 0) {
                transform.rotation = Rotation2D.SmoothLookAt(transform, Target, rotationSpeed);
            }

            Utils.Cooldown(ref noFollowTimer);
        }
    }

    public void Stop() {
        stopped = true;

        var particleEmission = particles.emission;
        // Turning off emission stops new particles; particles already emitted finish their
        // lifetime.
        particleEmission.enabled = false;
    }
}
