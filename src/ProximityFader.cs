/*
 * Fades this sprite toward the transparency alpha when a 2D trigger contact begins and back to
 * opaque when one ends. Each event stops this behaviour's coroutines first, so only one fade runs
 * at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProximityFader : MonoBehaviour
{
    [Tooltip("Transparency of the object when fade is active"), Range(0,1)]
    public float transparency;

    [Tooltip("Speed the sprite will fade in and out")]
    public float speed;


    SpriteRenderer sprite;

    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
    }


    IEnumerator FadeIn()
    {
        while(sprite.color.a > transparency)
        {
            Color color = sprite.color;
            // Each frame the alpha moves a speed×deltaTime share of the remaining gap; with speed
            // 5 at 60 fps it closes about 8% per frame, so it eases out as it nears the target.
            color.a = Mathf.Lerp(sprite.color.a, transparency, speed * Time.deltaTime);
            sprite.color = color;

            yield return null;
        }
    }

    IEnumerator FadeOut()
    {
        while(sprite.color.a < 1)
        {
            Color color = sprite.color;
            color.a = Mathf.Lerp(sprite.color.a, 1, speed * Time.deltaTime);
            sprite.color = color;

            yield return null;
        }
    }


    void OnTriggerEnter2D(Collider2D other)
    {
        StopAllCoroutines();
        StartCoroutine(FadeIn());
    }

    void OnTriggerExit2D(Collider2D other)
    {
        StopAllCoroutines();
        StartCoroutine(FadeOut());
    }
}
