/// <summary>
/// Moves this object's local x to the side the entity faces, then looks up the region block under
/// its world position. It returns that position when the block value is above 0, and Vector3.zero
/// otherwise.
/// </summary>
public class SpawnChecker : UnityEngine.MonoBehaviour {
    public EntityManager.Entity entity;

    public UnityEngine.Vector3 Check() {
        UnityEngine.Vector3 pos = transform.localPosition;
        // LastFacedDirection 1 puts the object on +x, and any other value puts it on −x. For
        // example, a local x of −0.5 becomes 0.5 when facing 1.
        if (entity.LastFacedDirection == 1) {
            transform.localPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Abs(pos.x), pos.y, pos.z);
        } else {
            transform.localPosition = new UnityEngine.Vector3(UnityEngine.Mathf.Abs(pos.x) * -1, pos.y, pos.z);
        }

        ChunkBlock cb = Region.Instance.GetChunkBlock(transform.position);

        if (Region.Instance.GetBlock(cb.chunk, cb.x, cb.y) > 0) {
            return transform.position;
        }

        return UnityEngine.Vector3.zero;
    }
}
