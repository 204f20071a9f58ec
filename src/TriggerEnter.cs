/*
 * Runs actions once for each collider that enters, only player-tagged ones when onlyPlayer is set.
 */
using UnityEngine;

public class TriggerEnter : Trigger
{
	private void OnTriggerEnter2D(Collider2D other)
	{
		if (!onlyPlayer || other.CompareTag(l_isPlayer))
		{
			if (activationCondition.Check())
				actions.Execute();
		}
	}
}
