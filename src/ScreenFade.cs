/// <summary>
/// Drives a full-screen overlay image. FadeIn raises alpha from 0 to 1 and leaves the image shown.
/// FadeOut lowers alpha from 1 to 0 and then disables the image. Each public method first stops any
/// running fade, so two coroutines never compete over the color. The overloads either take a color
/// (only its RGB is kept) or a start delay; the others use black with no delay.
/// </summary>
public class ScreenFade : UnityEngine.MonoBehaviour {
    public float speed = 1.0f;
    public UnityEngine.UI.Image image;

    /// <summary>
    /// Hides the overlay at once and cancels any fade in progress.
    /// </summary>
    public void Clear() {
        StopAllCoroutines();
        image.enabled = false;
    }

    public void FadeIn() {
        StopAllCoroutines();

        UnityEngine.Color color = UnityEngine.Color.black;
        color.a = 0f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeIn(0f));
    }

    public void FadeIn(UnityEngine.Color color) {
        StopAllCoroutines();

        color.a = 0f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeIn(0f));
    }

    public void FadeIn(float delay) {
        StopAllCoroutines();

        UnityEngine.Color color = UnityEngine.Color.black;
        color.a = 0f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeIn(delay));
    }

    public void FadeOut() {
        StopAllCoroutines();

        UnityEngine.Color color = UnityEngine.Color.black;
        color.a = 1f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeOut(0f));
    }

    public void FadeOut(UnityEngine.Color color) {
        StopAllCoroutines();

        color.a = 1f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeOut(0f));
    }

    public void FadeOut(float delay) {
        StopAllCoroutines();

        UnityEngine.Color color = UnityEngine.Color.black;
        color.a = 1f;
        image.color = color;
        image.enabled = true;
        StartCoroutine(DoFadeOut(delay));
    }

    /// <summary>
    /// Makes the overlay fully opaque black at once, with no coroutine.
    /// </summary>
    public void SetDark() {
        StopAllCoroutines();

        UnityEngine.Color color = UnityEngine.Color.black;
        color.a = 1f;
        image.color = color;
        image.enabled = true;
    }

    /// <summary>
    /// Alpha starts from the image's current color and falls by speed per second; at speed 1 a full
    /// fade takes about one second.
    /// </summary>
    System.Collections.IEnumerator DoFadeOut(float delay) {
        yield return new UnityEngine.WaitForSeconds(delay);

        UnityEngine.Color color = image.color;

        while (color.a > 0.0f) {
            // Yielding before the first step means the first change happens on the next frame.
            yield return null;
            color.a -= UnityEngine.Time.deltaTime * speed;
            image.color = color;
        }

        // Disabling the image at the end stops it being drawn once it is fully transparent.
        image.enabled = false;
    }

    /// <summary>
    /// Unlike DoFadeOut, this leaves the image enabled and opaque when it finishes.
    /// </summary>
    System.Collections.IEnumerator DoFadeIn(float delay) {
        yield return new UnityEngine.WaitForSeconds(delay);

        UnityEngine.Color color = image.color;

        while (color.a < 1.0f) {
            yield return null;
            color.a += UnityEngine.Time.deltaTime * speed;
            image.color = color;
        }
    }
}
