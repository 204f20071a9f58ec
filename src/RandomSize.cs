/// <summary>
/// Gives the object a random uniform scale between minSize and maxSize when it starts, then pulses
/// it with a coroutine. The object first grows to that size, then shrinks to 75% of it and grows
/// back twice, ending at full size. Scale moves at speed units per second.
/// </summary>
public class RandomSize : UnityEngine.MonoBehaviour {
    public float minSize;
    public float maxSize;
    public float speed;

    private UnityEngine.Vector3 targetScale;
    private UnityEngine.Vector3 scaleEffect;
    private bool decrease;

    private void Start() {
        float size = UnityEngine.Random.Range(minSize, maxSize);
        targetScale = new UnityEngine.Vector3(size, size, size);
        // The lower bound of the pulse. For example, a size of 2 gives a target of (2,2,2) and a
        // low point of (1.5,1.5,1.5).
        scaleEffect = targetScale * 0.75f;

        StartCoroutine(Increase());
    }

    private System.Collections.IEnumerator Increase() {
        int count = 0;
        while (true) {
            // MoveTowards lands exactly on its target once the remaining distance is within one
            // step. That exact landing is what lets the equality checks below detect arrival.
            transform.localScale = UnityEngine.Vector3.MoveTowards(transform.localScale, decrease ? scaleEffect : targetScale, UnityEngine.Time.deltaTime * speed);

            // Each arrival at a bound flips direction and counts one turn.
            if (!decrease && transform.localScale == targetScale) {
                decrease = true;
                count++;
            } else if (decrease && transform.localScale == scaleEffect) {
                decrease = false;
                count++;
            }

            // The arrivals go target, low, target, low, target, so count reaches 5 on the third
            // arrival at targetScale. The loop stops there, leaving the object at full size.
            if (transform.localScale == targetScale && count == 5) {
                break;
            }

            yield return null;
        }
    }
}
