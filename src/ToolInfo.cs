/*
 * Extends ActionInfo with two timing values, particlesTime and actionTime.
 */
using System;

[Serializable]
public class ToolInfo : ActionInfo
{
	public float particlesTime;
	public float actionTime;
}
