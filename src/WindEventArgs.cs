/*
 * Carries the current and previous wind force for wind-change events. UpdateArgs overwrites both,
 * so one instance can be refilled.
 */
using UnityEngine;
using System;

public class WindEventArgs : EventArgs
{
	public WindForce CurrentWind { get; private set; }
	public WindForce LastWind { get; private set; }

	public WindEventArgs(WindForce currentWind, WindForce lastWind)
	{
		CurrentWind = currentWind;
		LastWind = lastWind;
	}

	public void UpdateArgs(WindForce currentWind, WindForce lastWind)
	{
		CurrentWind = currentWind;
		LastWind = lastWind;
	}
}
