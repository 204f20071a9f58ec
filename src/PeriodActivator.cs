/*
 * Shows its objects only during one sun period, never on Internal maps, and hides them otherwise.
 */
using UnityEngine;
using ParticlePlayground;

public class PeriodActivator : MonoBehaviour {
    public TimeManager.SunPeriods activePeriod;
    public GameObject[] objects;

    void Start () {
        // Applies the current period right away, because the event fires only on changes.
        OnPeriodChange(TimeManager.Instance.SunPeriod);
        TimeManager.Instance.SunPeriodChanged += OnPeriodChange;
    }

    /// <summary>
    /// Unsubscribes so TimeManager, which survives scene loads, does not call into a destroyed
    /// component.
    /// </summary>
    void OnDestroy () {
        TimeManager.Instance.SunPeriodChanged -= OnPeriodChange;
    }

    public void OnPeriodChange (TimeManager.SunPeriods period) {
        if (period == this.activePeriod && Region.Instance.MapType != Map.MapType.Internal) {
            for (int i = 0; i < this.objects.Length; i++) {
                this.objects[i].SetActive(true);
            }
        } 
        else {
            for (int i = 0; i < this.objects.Length; i++) {
                this.objects[i].SetActive(false);
            }
        }
    }
}
