/*
 * Displays the player's ambient and current temperature, updating on each TemperatureChanged event
 * while enabled.
 */
using TMPro;
using UnityEngine;

public class TemperatureViewer : MonoBehaviour
{
    public TextMeshProUGUI ambient;
    public TextMeshProUGUI current;

    void OnEnable()
    {
        GameManager.Instance.player.Entity.EntityInfo.TemperatureChanged += OnChange;
    }
    void OnDisable()
    {
        GameManager.Instance.player.Entity.EntityInfo.TemperatureChanged -= OnChange;
    }

    void OnChange(float ambTemperature, float currentTemperature)
    {
        // The format "0.##" keeps up to two decimals, so 21.456 shows as 21.46 and 20 shows as 20.
        ambient.text = "Amb: " + ambTemperature.ToString("0.##") + " ºC";
        current.text = "Current: " + currentTemperature.ToString("0.##") + " ºC";
    }
}
