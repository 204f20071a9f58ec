/*
 * Button with an on/off state. TurnOn and TurnOff act only when the state differs, while Toogle
 * always flips it. Every change fires onChange, then the matching on or off event, then applies
 * the active or normal colors.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RiseTalkEditor
{
    public class ToogleButton : MonoBehaviour
    {
        public Button button;
        [Header("Normal")]
        public ColorBlock normal;
        [Header("Active")]
        public ColorBlock active;
        public UnityEvent onChange;
        public UnityEvent onTurnOn;
        public UnityEvent onTurnOff;

        /// <summary>
        /// Starts false, matching the normal colors applied in Start.
        /// </summary>
        private bool value;
        public bool Value
        {
            get
            {
                return value;
            }
        }

        private void Start()
        {
            button.colors = normal;
        }

        public void TurnOn()
        {
            if (!value)
            {
                value = true;
                onChange.Invoke();
                onTurnOn.Invoke();
                // The value is read again after the listeners run. If a listener turns the button
                // back off, the colors still reflect the final state.
                if (value)
                {
                    button.colors = active;
                }
                else
                {
                    button.colors = normal;
                }
            }
        }

        public void TurnOff()
        {
            if (value)
            {
                value = false;
                onChange.Invoke();
                onTurnOff.Invoke();
                if (value)
                {
                    button.colors = active;
                }
                else
                {
                    button.colors = normal;
                }
            }
        }

        public void Toogle()
        {
            value = !value;
            onChange.Invoke();
            if (value)
            {
                onTurnOn.Invoke();
            }
            else
            {
                onTurnOff.Invoke();
            }
            if (value)
            {
                button.colors = active;
            }
            else
            {
                button.colors = normal;
            }

            // Rebuilds canvas layout immediately so layout that depends on the toggle updates this
            // frame. Only Toogle does this.
            Canvas.ForceUpdateCanvases();
        }
    }
}
