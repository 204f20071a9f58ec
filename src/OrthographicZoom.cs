/*
 * Eases the main camera and any extra cameras toward a target orthographic size, and shifts
 * ambient and light shader values with that size. Mouse wheel input, gated by scene, game state,
 * modifier keys and pointer position, moves targetSize within the size range. Update blends
 * currentSize toward either that target or the dialogue size, and SetSizeImmediate skips the
 * blending.
 */
using System.Collections.Generic;
using UnityEngine;

public class OrthographicZoom : MonoBehaviour {
    public event GameManager.EmptyDelegate ZoomChanged;

    /// <summary>
    /// Camera current orthographic size.
    /// </summary>
    public float CurrentSize {
        get {
            return currentSize;
        }
        set {
            // Setting only changes the clamped target; currentSize follows over later frames, so a
            // read right after a set still returns the old value.
            targetSize = Mathf.Clamp(value, size.x, size.y);
        }
    }

    /// <summary>
    /// Sets the size value of the camera immediately, used when skipping time in radio, for example.
    /// </summary>
    /// <param name="size">New camera size.</param>
    public void SetSizeImmediate(float size) {
        currentSize = Mathf.Clamp(size, this.size.x, this.size.y);
        targetSize = currentSize;
        Utils.CamMain.orthographicSize = currentSize;
        for (int i = 0; i < extraCameras.Count; i++) {
            extraCameras[i].orthographicSize = currentSize;
        }
        if (ambientLightMaterial) {
            // Lighting offsets grow linearly from defaultZoom. With defaultZoom 6, size 10 and
            // ambientZoomFactor 0.02, _ObstacleAdd becomes defaultAmbientAdd + 0.08 and
            // _EmissionColorMul becomes defaultAmbientAdd + 0.096.
            ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd + (currentSize - defaultZoom) * ambientZoomFactor);
            ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd + (currentSize - defaultZoom) * (ambientZoomFactor + 0.004f));
        }
        // With lightZoomFactor 35, size 10 gives (10 - 6) * 35 = 140; at defaultZoom the value is
        // 0.
        Shader.SetGlobalFloat("_ObstacleMulExtra", (currentSize - defaultZoom) * lightZoomFactor);
    }

    private void Start() {
        currentSize = Utils.CamMain.orthographicSize;
        targetSize = currentSize;
        lastTarget = currentSize;
        if (ambientLightMaterial) {
            ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd);
            ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd);
            ambientLastUpdate = true;
        }
        Shader.SetGlobalFloat("_ObstacleMulExtra", 0);
    }

    private void Update() {
        // Viewport coordinates run from 0 to 1 across the main camera, so the checks below ignore
        // the wheel while the cursor is outside it.
        var viewPointPosition = Utils.CamMain.ScreenToViewportPoint(Input.mousePosition);
        float t;

        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Region ||
            GameManager.Instance.State != GameState.Dialogue) {
            // A control or command key must be held for wheel zoom, except in RiseTalk and the
            // menu scene.
            bool sometimeKeyPressed = Input.GetKey(KeyCode.LeftControl) ||
                Input.GetKey(KeyCode.LeftCommand) ||
                SceneDefinitions.Instance.scene == SceneDefinitions.Scene.RiseTalk;

            bool wheelUp = cInput.GetKey("WheelUp");
            bool wheelDown = cInput.GetKey("WheelDown");

            if (sometimeKeyPressed || SceneDefinitions.Instance == null || SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu) {
                if ((wheelUp || wheelDown) && viewPointPosition.x > 0 && viewPointPosition.x < 1 && viewPointPosition.y > 0 && viewPointPosition.y < 1) {
                    // The menu allows zoom only when the map editor manager permits it;
                    // PointerOverCanvas.over then blocks zoom while the pointer is over UI.
                    if (SceneDefinitions.Instance == null || SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region ||
                        SceneDefinitions.Instance.scene == SceneDefinitions.Scene.RiseTalk ||
                        (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu && MapEditor.MapEditorManager.Instance.AllowZoom) ) {
                        if (!PointerOverCanvas.over) {
                            // In a region, zoom needs admin mode, a Terrain map or a map whose
                            // zoomType is Dynamic.
                            if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Region ||
                                GameManager.Instance.AdminMode || Region.Instance.MapType == Map.MapType.Terrain || Region.Instance.map.zoomType == Map.ZoomType.Dynamic) {
                                if (wheelUp) {
                                    // Wheel steps in the same direction less than 0.1 seconds
                                    // apart double the step. With wheelSensitivity 0.5, a fast run
                                    // moves 0.5, 1, 2, 4, up to the clamp; a pause or a change of
                                    // direction resets the step to wheelSensitivity.
                                    if (Time.time <= wheelThreshold && lastIsUp) {
                                        lastTimeSensitivity *= 2;
                                    } else {
                                        lastTimeSensitivity = wheelSensitivity;
                                    }
                                    wheelThreshold = Time.time + 0.1f;
                                    lastIsUp = true;
                                    targetSize = Mathf.Clamp(targetSize - lastTimeSensitivity, size.x, size.y);
                                } else if (wheelDown) {
                                    if (Time.time <= wheelThreshold && !lastIsUp) {
                                        lastTimeSensitivity *= 2;
                                    } else {
                                        lastTimeSensitivity = wheelSensitivity;
                                    }
                                    wheelThreshold = Time.time + 0.1f;
                                    lastIsUp = false;
                                    targetSize = Mathf.Clamp(targetSize + lastTimeSensitivity, size.x, size.y);
                                }
                            }
                        }
                    }
                }
            }
        }
        // The dialogue size overrides the target without changing targetSize, so the earlier zoom
        // returns after the dialogue; sizeDialogue is not clamped to the size range.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && GameManager.Instance.State == GameState.Dialogue &&  Dialogue.Instance.DialogueZoom) {
            t = sizeDialogue;
        } else {
            t = targetSize;
        }

        // Fires once per change of the effective target, not on each eased frame.
        if (lastTarget != t && ZoomChanged != null) {
            ZoomChanged();
        }

        if (currentSize != t) {
            // This is the Lerp fraction per frame: zoomSpeed 4 at 0.016 seconds gives 0.064.
            // Within 0.3 of the target, (0.3 - gap) / 2 is added, so a gap of 0.1 raises it to
            // 0.164 and the size settles instead of creeping.
            float cSpeed = zoomSpeed * Time.deltaTime;
            if (Mathf.Abs(t - currentSize) < 0.3f) {
                cSpeed = (0.3f - Mathf.Abs(t - currentSize)) / 2 + cSpeed;
            }
            currentSize = Mathf.Lerp(currentSize, t, cSpeed);
            Utils.CamMain.orthographicSize = currentSize;
            for (int i = 0; i < extraCameras.Count; i++) {
                extraCameras[i].orthographicSize = currentSize;
            }
            if (ambientLightMaterial) {
                // In the menu with obstacle rendering off, the ambient values use a fixed +0.15
                // instead of the zoom-based offsets.
                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu && !Light2D.LightingSystem.Instance.renderObstacles) {
                    ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd + 0.15f);
                    ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd + 0.15f);
                } else {
                    ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd + (currentSize - defaultZoom) * ambientZoomFactor);
                    ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd + (currentSize - defaultZoom) * (ambientZoomFactor + 0.004f));
                }
            }
            Shader.SetGlobalFloat("_ObstacleMulExtra", (currentSize - defaultZoom) * lightZoomFactor);
        }

        // Reapplies the menu ambient values when the lighting system's renderObstacles setting
        // flips, even without zoom movement; ambientLastUpdate records which set was applied last.
        if (SceneDefinitions.Instance != null && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu && ambientLightMaterial && ambientLastUpdate != Light2D.LightingSystem.Instance.renderObstacles) {
            if (!Light2D.LightingSystem.Instance.renderObstacles) {
                ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd + 0.15f);
                ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd + 0.15f);
                ambientLastUpdate = false;
            } else {
                ambientLightMaterial.SetFloat("_ObstacleAdd", defaultAmbientAdd + (currentSize - defaultZoom) * ambientZoomFactor);
                ambientLightMaterial.SetFloat("_EmissionColorMul", defaultAmbientAdd + (currentSize - defaultZoom) * (ambientZoomFactor + 0.004f));
                ambientLastUpdate = true;
            }
        }

        lastTarget = t;
    }

    /// <summary>
    /// x is the minimum and y the maximum orthographic size that wheel input, the CurrentSize
    /// setter and SetSizeImmediate clamp to.
    /// </summary>
    [MinMaxSlider(2f, 48f)]
    public Vector2 size;
    public float sizeDialogue;
    public float wheelSensitivity;
    public float zoomSpeed = 4f;

    public float defaultZoom = 6f;
    [Header("Ambient Light")]
    public Material ambientLightMaterial;
    public float defaultAmbientAdd;
    public float ambientZoomFactor = 0.02f;
    public List<Camera> extraCameras;

    [Header("Light Sources")]
    public float lightZoomFactor = 35;

    float currentSize;
    float targetSize;
    float lastTarget;

    bool ambientLastUpdate = false;
    float wheelThreshold = 0;
    float lastTimeSensitivity = 0;
    bool lastIsUp = false;
}
