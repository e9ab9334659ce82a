using UnityEngine;

namespace PelteTo
{
	/// <summary>
	/// Marks a molecular bond in a model; the streamer keeps such objects as scene objects.
	/// </summary>
	public class DrawMolecularBond : MonoBehaviour
	{
	}
}
