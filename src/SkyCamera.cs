/// <summary>
/// Moves this object only vertically, following the main camera's y offset from ReferencePosition
/// scaled by speedY and clamped between minYHeight and maxYHeight. Its x and z stay at their
/// starting values.
/// </summary>
public class SkyCamera : UnityEngine.MonoBehaviour {
    public float speedY = 0.03f;
    public float maxYHeight;
    public float minYHeight;

    private UnityEngine.Vector3 initialPosition;
    public UnityEngine.Vector3 ReferencePosition;

    void Start() {
        initialPosition = new UnityEngine.Vector3(transform.position.x, transform.position.y, transform.position.z);
    }

    void Update() {
        UnityEngine.Vector3 diff = Utils.CamMain.transform.position - ReferencePosition;
            
        // Example: with speedY 0.03, a camera 100 units above the reference and a start y of 5,
        // the height is 8 before clamping.
        float currentHeight = initialPosition.y + (diff.y * speedY);
        
        transform.position = new UnityEngine.Vector3(initialPosition.x, UnityEngine.Mathf.Clamp(currentHeight, minYHeight, maxYHeight), initialPosition.z);
    }
}
