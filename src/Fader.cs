/*
 * Fades the alpha of up to three materials toward zero after a collider enters this object's
 * trigger, and back toward one after a collider leaves. Changes go to the Material objects
 * themselves, so every renderer that shares them fades too.
 */
using UnityEngine;

public class Fader : MonoBehaviour
{
    public Material mat1;
    public Material mat2;
    public Material mat3;
    public float fadespeed = 2.0f;
    // Toggle between wheter fadein or out
    bool isToFade = false;

    // Update is called once per frame
    void Update()
    {
        if (isToFade == true)
        {
            FadeOut();
        }
        else
        {
            FadeIn();
        }
    }

    private void FadeOut()
    {
        if (mat1 && mat1.color.a != 0)
        {
            Color col = mat1.color;
            // Lerp moves a share of the remaining gap each frame. With fadespeed 2 at 60 fps that
            // is about 3% per frame, and a frame of half a second or more gives t of 1, which
            // jumps straight to 0.
            col.a = Mathf.Lerp(mat1.color.a, 0f, Time.deltaTime * fadespeed);
            mat1.color = col;
        }

        if (mat2 && mat2.color.a != 0)
        {
            Color col = mat2.color;
            col.a = Mathf.Lerp(mat2.color.a, 0f, Time.deltaTime * fadespeed);
            mat2.color = col;
        }

        if (mat3 && mat3.color.a != 0)
        {
            Color col = mat3.color;
            col.a = Mathf.Lerp(mat3.color.a, 0f, Time.deltaTime * fadespeed);
            mat3.color = col;
        }
    }

    private void FadeIn()
    {
        if (mat1 && mat1.color.a != 1)
        {
            Color col = mat1.color;
            col.a = Mathf.Lerp(mat1.color.a, 1f, Time.deltaTime * fadespeed);
            mat1.color = col;
        }

        if (mat2 && mat2.color.a != 1)
        {
            Color col = mat2.color;
            col.a = Mathf.Lerp(mat2.color.a, 1f, Time.deltaTime * fadespeed);
            mat2.color = col;
        }

        if (mat3 && mat3.color.a != 1)
        {
            Color col = mat3.color;
            col.a = Mathf.Lerp(mat3.color.a, 1f, Time.deltaTime * fadespeed);
            mat3.color = col;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        isToFade = true;
    }

    void OnTriggerExit(Collider other)
    {
        isToFade = false;
    }
}
