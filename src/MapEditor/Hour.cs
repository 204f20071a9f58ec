/*
 * Hour part of a time control. At start it loads the hour from TimeManager and shows it
 * zero-padded. On mouse scroll it adds the scroll steps, wraps the result into 0–23, and sends the
 * new hour together with the Minute component's minute to TimeManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class Hour : MonoBehaviour, IScrollHandler
    {
        public TextMeshProUGUI text;
        public Minute minute;

        private int hour;

        public int HourTime
        {
            get { return hour; }
        }

        private void Start()
        {
            UpdateTime();
        }

        public void UpdateTime()
        {
            // Drops the fraction of the manager's hour, for example 13.75 becomes 13.
            hour = Mathf.FloorToInt(TimeManager.Instance.Hour);

            UpdateText();
        }

        public void UpdateText()
        {
            // Pads single digits, so 7 is shown as "07".
            text.text = (hour < 10 ? "0" : "") + hour.ToString();
        }

        public void OnScroll(PointerEventData eventData)
        {
            // The cast truncates toward zero, so a scroll delta of 0.5 adds nothing.
            AddHour((int)eventData.scrollDelta.y);
        }

        public void AddHour(int value)
        {
            this.hour += value;

            // Wraps in both directions, for example 23 + 2 gives 1 and 0 - 1 gives 23.
            while (hour >= 24)
            {
                hour -= 24;
            }
            while (hour < 0)
            {
                hour += 24;
            }

            UpdateText();
            TimeManager.Instance.SetSunTime(this.hour, this.minute.MinuteTime);
        }
    }
}
