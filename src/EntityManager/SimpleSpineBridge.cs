/*
 * Plays one-off or looping Spine animations on track 1, and queues an empty animation after each
 * one to end it.
 */
using Spine;
using UnityEngine;

namespace EntityManager
{
	public class SimpleSpineBridge : SpineBridge
	{
		public override float PlayAnimation(string animName, bool hideMainHand =
				false, bool loop = false, float time = 0)
		{
			float execTime = 0;
			// Callers holding a SpineBridge reference that leave out time pass its default, -1.
			if (time < 0)
				time = 0;
			// A time of 0 means no end for loops (delay 100000) and clip length plus 0.05
			// otherwise. For example, a 1.2 s clip queues its end at 1.25 and returns 1.25, while
			// an endless loop returns 0.
			if (time == 0)
			{ execTime = 100000; }
			else
			{ execTime = time; }
			var trackEntry = skeleton.state.SetAnimation(1, animName, loop);
			skeleton.state.AddEmptyAnimation(1, 0.001f, loop ? execTime : time == 0 ?
					 trackEntry.animation.duration + 0.05f :
					 execTime);
			if (loop && time == 0)
			{ return 0; }
			else
			{ return time == 0 ? trackEntry.animation.duration + 0.05f : execTime; }
		}

		public override void RemoveAnimation()
		{
			skeleton.state.SetEmptyAnimation(1, 0.2f);
		}

		public override bool IsExecutingAnimation()
		{
			return (skeleton.state.GetCurrent(1) != null);
		}
	}
}
