/*
 * Entry node whose transition button appears only while it has no outgoing transition, limiting it
 * to one.
 */
using TMPro;
using UnityEngine;

namespace RiseTalkEditor
{
    public class StartNode : Node
    {
        public Color color = Color.white;

        public override Color TransitionColor()
        {
            return color;
        }

        protected override void ActivateTransitionButton()
        {
            if(transitions.Count == 0)
                base.ActivateTransitionButton();
        }
    }
}
