/*
 * Copies another TextMeshProUGUI label's text into this object's label every frame and hides this
 * object once the source label is destroyed.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class AmmoQuantity : MonoBehaviour
{
    private TextMeshProUGUI quantity;
    private TextMeshProUGUI reference;

    public void StartMirror(TextMeshProUGUI reference) {
        // The own label is looked up lazily on the first call and then reused.
        if (!quantity)
            quantity = GetComponent<TextMeshProUGUI>();

        this.reference = reference;
        StartCoroutine(DoMirror());
    }

    public void StopMirror() {
        StopAllCoroutines();
    }

    private IEnumerator DoMirror() {
        while (true) {
            if (reference)
                quantity.text = reference.text;
            else {
                // Deactivating the GameObject halts its coroutines, and the break ends the loop
                // either way.
                gameObject.SetActive(false);
                break;
            }
            yield return null;
        }
    }
}
