namespace PelteTo
{
	/// <summary>
	/// A saved state of the scene; the camera part is its view.
	/// </summary>
	public class AnatomyState
	{
		public FocusCameraData focusCamData;
	}

	/// <summary>
	/// Carried by DoStateTransition: the state to move to, over time or at once.
	/// </summary>
	public class TransitionAnatomyState
	{
		public AnatomyState finalState;
		public bool doImmediate;
	}
}
