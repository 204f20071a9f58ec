/*
 * Links an entity to a Spine skeleton and its renderers. Subclasses supply PlayAnimation,
 * RemoveAnimation and IsExecutingAnimation, while the base handles facing, sorting layers, hiding
 * and three shader-driven effects. Fades and the disintegration run as coroutines on
 * GameManager.Instance. They write per-renderer values through one shared MaterialPropertyBlock
 * that Awake creates, so Awake must run before any fade starts. Only the latest fade is tracked in
 * fadeRoutine, so each fade request replaces the one before it. The disintegration is not tracked,
 * so neither fade stops it.
 */
using System.Collections;
using UnityEngine;

namespace EntityManager {
public abstract class SpineBridge : MonoBehaviour {
    public Entity entity;
    protected Spine.Unity.SkeletonAnimation skeleton;
    public MeshRenderer[] renderers;
    public Transform spriteRenderersParent;
    /// <summary>
    /// Reused for every renderer on every frame. GetPropertyBlock first loads that renderer's
    /// current values into it, so only the animated property changes and the renderer's other
    /// overrides are kept.
    /// </summary>
    private MaterialPropertyBlock propBlock;
    /// <summary>
    /// Handle of the fade coroutine running on GameManager, kept so the next fade can stop it; null
    /// until the first fade starts.
    /// </summary>
    private Coroutine fadeRoutine;

    /// <summary>
    /// Raised when a fade is requested, before its coroutine starts, not when the fade completes.
    /// </summary>
    public event GameManager.EmptyDelegate FadedToOpaque;
    public event GameManager.EmptyDelegate FadedToTransparent;

    public abstract float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1f);
    public abstract void RemoveAnimation();
    public abstract bool IsExecutingAnimation();

    protected virtual void Awake() {
        skeleton = GetComponent<Spine.Unity.SkeletonAnimation>();
        propBlock = new MaterialPropertyBlock();
    }

    public void SetInitialSide() {
        // && binds tighter than ||, so this flips when the initial side is Left and the direction
        // is not inverted, or Right and inverted. For example, Right with invertedDirection set
        // gives FlipX true.
        if (entity.InitialSide == SideDirection.Left && !entity.invertedDirection || entity.InitialSide == SideDirection.Right && entity.invertedDirection) {
        	skeleton.skeleton.FlipX = true;
        	return;
        }
        skeleton.skeleton.FlipX = false;
    }

    public void SetSortingLayer(int sortingLayerID) {
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].sortingLayerID = sortingLayerID;
        }

        if (spriteRenderersParent == null)
            return;

        // Also covers any renderers under the optional sprite parent, including one on the parent
        // object itself.
        foreach (var renderer in spriteRenderersParent.GetComponentsInChildren<Renderer>())
            renderer.sortingLayerID = sortingLayerID;
    }

    /// <summary>
    /// Hidden renderers are switched back on by DoFadeToOpaque on its first step, so a later
    /// FadeToOpaque brings them back.
    /// </summary>
    public void DisableRenderers() {
        for (int i = 0; i < renderers.Length; i++) {
            renderers[i].enabled = false;
        }
        if (spriteRenderersParent != null)
            spriteRenderersParent.gameObject.SetActive(false);
    }

    public virtual void FadeToOpaque() {
        if (FadedToOpaque != null)
            FadedToOpaque();
        // Any earlier fade is stopped first; the fade itself runs on the GameManager so
        // it keeps going if this object is deactivated.
        StopAllCoroutines();
        if (fadeRoutine != null) GameManager.Instance.StopCoroutine(fadeRoutine);
        fadeRoutine = GameManager.Instance.StartCoroutine(DoFadeToOpaque());
    }

    protected virtual IEnumerator DoFadeToOpaque() {
        // Waits three frames before the first alpha step.
        yield return null;
        yield return null;
        yield return null;
        float alpha = 0;
        SpriteRenderer[] sprites = new SpriteRenderer[0];
        if (spriteRenderersParent != null)
            sprites = spriteRenderersParent.GetComponentsInChildren<SpriteRenderer>();
        bool checkDisabled = true;
        while (alpha < 1) {
	        // Alpha rises 3 per second, so a full fade takes about a third of a second; at 60 fps
	        // each frame adds about 0.05, roughly 20 frames in all.
	        alpha += Time.deltaTime * 3f;
	        for (int i = 0; i < renderers.Length; i++) {
	            renderers[i].GetPropertyBlock(propBlock);
	            propBlock.SetFloat("_Alpha", alpha);
	            renderers[i].SetPropertyBlock(propBlock);
	        }
	        for (int i = 0; i < sprites.Length; i++) {
	            Color color = sprites[i].color;
	            color.a = alpha;
	            sprites[i].color = color;
	        }

	        // Re-enabling happens once, after the first small alpha has been written, so hidden
	        // renderers return nearly transparent rather than at full opacity. Only the first
	        // renderer's enabled flag decides whether this runs.
	        if (checkDisabled) {
	            checkDisabled = false;
	            if (renderers.Length > 0 && !renderers[0].enabled) {
	                for (int i = 0; i < renderers.Length; i++) {
	                    renderers[i].enabled = true;
	                }
	                if (spriteRenderersParent != null)
	                    spriteRenderersParent.gameObject.SetActive(true);
	            }
	        }

	        yield return null;

	    }
    }

    public virtual void FadeToTransparent() {
        if (FadedToTransparent != null)
            FadedToTransparent();
        // A fade started earlier runs on the GameManager and is stopped here, so a fade-in and
        // fade-out never overlap.
        StopAllCoroutines();
        if (fadeRoutine != null) GameManager.Instance.StopCoroutine(fadeRoutine);
        fadeRoutine = GameManager.Instance.StartCoroutine(DoFadeToTransparent());
    }

    protected virtual IEnumerator DoFadeToTransparent() {
        // Waits only one frame here, against three for the fade-in.
        yield return null;
        float alpha = 1f;
        SpriteRenderer[] sprites = new SpriteRenderer[0];
        if (spriteRenderersParent != null)
            sprites = spriteRenderersParent.GetComponentsInChildren<SpriteRenderer>();
        while (alpha > 0) {
	        alpha -= Time.deltaTime * 3f;
            // Clamped so the last step writes exactly 0 and the loop ends; renderers stay enabled
            // with zero alpha.
            if (alpha < 0) alpha = 0;
	        for (int i = 0; i < renderers.Length; i++) {
	            renderers[i].GetPropertyBlock(propBlock);
	            propBlock.SetFloat("_Alpha", alpha);
	            renderers[i].SetPropertyBlock(propBlock);
	        }
	        for (int i = 0; i < sprites.Length; i++) {
	            Color color = sprites[i].color;
	            color.a = alpha;
	            sprites[i].color = color;
	        }

	        yield return null;

	    }
    }
    
    /// <summary>
    /// Started on GameManager without keeping the handle, so neither the fades nor
    /// StopAllCoroutines on this object stop it.
    /// </summary>
    public virtual void Desintegrate(System.Action actionOnFinish) {
    	GameManager.Instance.StartCoroutine(DoDesintegrate(actionOnFinish));
    }

    protected virtual IEnumerator DoDesintegrate(System.Action actionOnFinish) {
        float blend = 0;
        SpriteRenderer[] sprites = new SpriteRenderer[0];
        if (spriteRenderersParent != null)
            sprites = spriteRenderersParent.GetComponentsInChildren<SpriteRenderer>();
        while (blend < 1) {
	        // Blend rises 0.5 per second, so the loop lasts about 2 seconds.
	        blend += Time.deltaTime * 0.5f;
	        for (int i = 0; i < renderers.Length; i++) {
	            renderers[i].GetPropertyBlock(propBlock);
	            propBlock.SetFloat("_Blend", blend);
	            renderers[i].SetPropertyBlock(propBlock);
	        }
	        for (int i = 0; i < sprites.Length; i++) {
	            Color color = sprites[i].color;
	            // Sprites fade 1.5 times faster than the blend: at blend 0.4 alpha is 0.4, and
	            // alpha reaches 0 once blend passes about 0.67, roughly 1.3 seconds in.
	            color.a = Mathf.Clamp01(1 - blend * 1.5f);
	            sprites[i].color = color;
	        }

	        yield return null;

	    }

        // Runs once, after the blend has reached 1; a null callback is allowed.
        if (actionOnFinish != null)
        	actionOnFinish();
    }
}
}
