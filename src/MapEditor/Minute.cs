/*
 * Minute spinner for the editor's sun time. It reads the minute from TimeManager at start;
 * scrolling changes it, carries into the linked Hour, and writes both back.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

namespace MapEditor {
public class Minute : MonoBehaviour, IScrollHandler{

    public TextMeshProUGUI text;
    public Hour hour;

    private int minute;

    public int MinuteTime {
        get { return minute; }
    }

    private void Start() {
        UpdateTime();
    }

    public void UpdateTime(){
        // Takes the sun time modulo 60 and floors it, e.g. 754.7 gives 34.7, then 34.
        minute = Mathf.FloorToInt((float)TimeManager.Instance.CurrentSunTime % 60);
        UpdateText();
    }

    public void UpdateText(){
        text.text = (minute < 10? "0" : "") + minute.ToString();
    }

    public void OnScroll(PointerEventData eventData){
        minute += (int)eventData.scrollDelta.y;
        // Wraps with a carry: 58 plus a scroll of 3 becomes 1 and adds one hour; -2 becomes 58 and
        // removes one hour.
        while(minute >= 60){
            minute -= 60;
            hour.AddHour(1);
        }
        while(minute < 0){
            minute += 60;
            hour.AddHour(-1);
        }
        UpdateText();
        TimeManager.Instance.SetSunTime(hour.HourTime, minute);
    }
}

}
