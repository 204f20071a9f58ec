/*
 * Pairs a window with the world position it was opened for.
 */
using UnityEngine;

public struct OpenWindowDistance{
	public Window window;
	public Vector3 position;

	public OpenWindowDistance(Window window, Vector3 position){
		this.window = window;
		this.position = position;
	}
}
