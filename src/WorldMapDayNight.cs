/*
 * Each frame, sets the sun light's color from the light transition for the current in-game hour.
 */
using UnityEngine;

public class WorldMapDayNight : MonoBehaviour {
    public Light sunLight;
    public LightTransitions lightTransitions;

    void Update() {
        var currentLight = lightTransitions.GetTransition(TimeManager.Instance.Hour, false, 0d);
        sunLight.color = currentLight.worldMapLight;
    }
}
