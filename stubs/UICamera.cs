// Stand-in for NGUI's UICamera: only the input state the camera scripts read. The host (the example
// or the tests) sets it in place of NGUI's input handling.
using UnityEngine;

public static class UICamera
{
	/// <summary>
	/// -1 the left mouse button, -2 the right, -3 the middle; 0 and up are touches.
	/// </summary>
	public static int currentTouchID = -1;

	public static RaycastHit lastHit;
}
