// Stands in for UVTextureAnimator (a sprite-sheet UV animation component): plain, Reset starts the sheet again from its first frame.
using UnityEngine;

public class UVTextureAnimator : MonoBehaviour
{
	// Frame of the sheet shown now.
	internal int frame;

	public void Reset() { frame = 0; }
}
