/// <summary>
/// Keeps the listed render textures and the screen resolution matched to the window size, checking
/// at start and every half second after that. The size is raised to at least 800×600. Width is then
/// widened or narrowed so the aspect ratio stays between 4:3 and about 2.37:1. Height is never
/// changed by the aspect limits.
/// </summary>
public class RenderTargetScaler : UnityEngine.MonoBehaviour {
    public UnityEngine.RenderTexture[] textures;
    public UnityEngine.Camera[] cameras;

    private int width;
    private int height;
    private int[] indexes;

    private void Start() {
        CheckResize();
        InvokeRepeating("CheckResize", 0.5f, 0.5f);
    }

    private void CheckResize() {
        // The stored size is the clamped one. Because SetResolution applies it to the screen, the
        // next check normally finds equal values and does nothing.
        if (width != UnityEngine.Screen.width || height != UnityEngine.Screen.height) {
            height = UnityEngine.Screen.height;
            width = UnityEngine.Screen.width;

            if (width < 800) width = 800;
            if (height < 600) height = 600;

            // Example: a 1000×900 window has ratio 1.11, below 4:3, so width becomes
            // CeilToInt(900×1.333333)=1200. A 2560×1000 window has ratio 2.56, so width becomes
            // CeilToInt(2370.37)=2371.
            if ((float)width / (float)height < 1.333f) {
                width = UnityEngine.Mathf.CeilToInt(height * 1.333333f);
            } else if ((float) width / (float) height > 2.37037f) {
                width = UnityEngine.Mathf.CeilToInt(height * 2.37037f);
            }

            foreach (UnityEngine.RenderTexture rt in textures) {
                // A render texture's size can only be changed while it is not created, so it is
                // released, resized and then created again.
                if (rt.IsCreated()) {
                    rt.Release();
                } // Check if created and destroy it

                rt.width = width;
                rt.height = height;
                rt.Create();
            }

            UnityEngine.Screen.SetResolution(width, height, UnityEngine.Screen.fullScreen);


            for (int i = 0; i < cameras.Length; i++) {
                cameras[i].enabled = false;
                cameras[i].enabled = true;
            }
        }
    }
}
