/*
 * Tracks a group of landing spots, reports whether any is free, picks a random free one and
 * forwards change messages to Changed subscribers; a Burn message closes every spot for good.
 */
using UnityEngine;

public class LandingManager : MonoBehaviour, ILanding {
    public LandingSpot[] landingSpots;
    private bool burning;

    public bool HaveFreeSpot {
        get {
            if (landingSpots.Length == 0 || burning) {
                return false;
            }
            for (int i = 0; i != landingSpots.Length; i++) {
                if (landingSpots[i].Free) {
                    return true;
                }
            }
            return false;
        }
    }

    public LandingSpot GetRandomSpot() {
        // Starts at a random index and walks forward, wrapping to 0, until a free spot; with 3
        // spots a roll of 500 starts at 2. Expects a free spot, as HaveFreeSpot reports.
        int indice = Random.Range(0, 1000) % landingSpots.Length;
        while (!landingSpots[indice].Free) {
            indice++;
            if (indice == landingSpots.Length) {
                indice = 0;
            }
        }
        return landingSpots[indice];
    }

    public void OnChanged(string message) {
        if (message == "Burn") {
            burning = true;
        }
        if (Changed != null) {
            Changed(message);
        }
    }

    public event WorldItem.LandingChanged Changed;
}
