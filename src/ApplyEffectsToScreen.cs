/*
 * Replaces the camera's output with the renderWithEffects texture and ignores the source image.
 */
using UnityEngine;

public class ApplyEffectsToScreen : MonoBehaviour
{
    public RenderTexture renderWithEffects;

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(renderWithEffects, destination);
    }
}
