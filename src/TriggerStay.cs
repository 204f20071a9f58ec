/*
 * Runs actions on every physics step an accepted collider stays inside.
 */
using UnityEngine;

public class TriggerStay : Trigger
{
	private void OnTriggerStay2D(Collider2D other)
	{
		if (!onlyPlayer || other.CompareTag(l_isPlayer))
		{
			if (activationCondition.Check())
				actions.Execute();
		}
	}
}
