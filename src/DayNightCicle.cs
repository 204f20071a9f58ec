/*
 * Every frame, samples a light-transition table with the current hour, the weather and the rain
 * timer, then applies the result to the sky material, the background colors, the ambient light and
 * the sunlight. The sky blends two textures by a blend factor, and the wrapper properties write to
 * the material only when a value changes. Outside the region scene the rain inputs are fixed: not
 * raining, with a rain timer of -100. The table comes from the region generator in that scene and
 * from the region in every other scene.
 */
using UnityEngine;


public class DayNightCicle : MonoBehaviour
{
    public Background background;
    public Material ambientLightMat;
    public SunlightController sunlight;

    /// <summary>
    /// Per-renderer instance returned by Renderer.material, so edits don't change the shared asset.
    /// </summary>
    Material skyMaterial;

    Texture fromTexture;
    Texture toTexture;
    float blend;

    Texture FromTexture
    {
        get { return fromTexture; }
        set
        {
            if (fromTexture != value)
            {
                fromTexture = value;
                skyMaterial.SetTexture("_MainTex", fromTexture);
            }
        }
    }
    Texture ToTexture
    {
        get { return toTexture; }
        set
        {
            if (toTexture != value)
            {
                toTexture = value;
                skyMaterial.SetTexture("_Texture2", toTexture);
            }
        }
    }
    float Blend
    {
        get { return blend; }
        set
        {
            if (blend != value)
            {
                blend = value;
                skyMaterial.SetFloat("_Blend", blend);
            }
        }
    }

    void Start()
    {
        skyMaterial = GetComponent<Renderer>().material;
        // Written directly because the Blend setter skips values equal to the cached 0; without
        // this, a first blend of 0 would leave the material's own blend value in place.
        skyMaterial.SetFloat("_Blend", 0f);
        SetTransition();
    }

    void Update()
    {
        SetTransition();
    }

    void SetTransition()
    {
        float time = TimeManager.Instance.Hour;
        double rainTimer = -100f;
        bool isRaining = false;
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            // While the game is saving to quit, this frame's lighting is left unchanged.
            if (GameManager.Instance.IsSavingToQuit)
                return;

            rainTimer = GameManager.Instance.RainTimer;
            isRaining = GameManager.Instance.Weather == Weather.Rainy;
        }
        else
        {
            rainTimer = -100.0;
            isRaining = false;
        }
        BlendedTransition blended;

        // Try to use the generator light transition
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.RegionGenerator)
        {
            blended = RegionGeneratorManager.Instance.lightTransitions.GetTransition(time, isRaining, rainTimer);
        }
        else
        {
            blended = Region.Instance.lightTransitions.GetTransition(time, isRaining, rainTimer);
        }


        FromTexture = blended.fromSkyTexture;
        ToTexture = blended.toSkyTexture;
        Blend = blended.blend;
        if (background)
        {
            background.BackgroundColor = blended.backgroundColor;
            background.LastBackgroundColor = blended.lastBackgroundColor;
        }
        // In the region scene with obstacle rendering off, the back ambient and a fixed
        // translucent white overlay are used whatever the map's light type.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && !Light2D.LightingSystem.Instance.renderObstacles)
        {
            RenderSettings.ambientLight = blended.ambientLightBack;
            ambientLightMat.SetColor("_Color", new Color(1, 1, 1, 0.87f));
        }
        else
        {
            if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.RegionGenerator && Region.Instance.map != null)
            {
                // Default maps take ambient light from the transition, and Custom maps use their
                // own background light color. Both use the internal overlay color on Internal
                // maps.
                switch (Region.Instance.map.lightType)
                {
                    case Map.LightType.Default:
                        RenderSettings.ambientLight = blended.ambientLightBack;
                        ambientLightMat.SetColor("_Color", Region.Instance.map.Type == Map.MapType.Internal ? blended.ambientInternalLight : blended.ambientLight);
                        break;
                    case Map.LightType.Custom:
                        RenderSettings.ambientLight = Region.Instance.map.backgroundLightColor;
                        ambientLightMat.SetColor("_Color", Region.Instance.map.Type == Map.MapType.Internal ? blended.ambientInternalLight : blended.ambientLight);
                        break;
                }
            }
            else
            {
                // Covers the generator scene and scenes with no map loaded.
                RenderSettings.ambientLight = blended.ambientLightBack;
                ambientLightMat.SetColor("_Color", blended.ambientLight);
            }

        }

        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.RegionGenerator)
        {
            // On Internal maps the sunlight keeps its last color and angle. The angle is applied
            // as a rotation about Z.
            if (Region.Instance.map == null || Region.Instance.map.Type != Map.MapType.Internal)
            {
                sunlight.Color = blended.sunlight;
                sunlight.transform.eulerAngles = new Vector3(0f, 0f, blended.sunlightAngle);
            }
        }
    }
}
