namespace PelteTo
{
	public static class CAButtonType
	{
		/// <summary>
		/// True for the primary button: NGUI's left mouse button, -1.
		/// </summary>
		public static bool IsPrimary(int touchID)
		{
			return touchID == -1;
		}
	}
}
