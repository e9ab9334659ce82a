using UnityEngine;

namespace PelteTo
{
	public class ApplicationVariables : MonoBehaviour
	{
		public static ApplicationVariables use;

		/// <summary>
		/// When true, collections are read from, and cached in, the local folders.
		/// </summary>
		public static bool isLocal;

		public HardwarePlatform hardwarePlatform = HardwarePlatform.Desktop;

		public enum HardwarePlatform
		{
			Desktop,
			zSpace
		}

		void Awake()
		{
			use = this;
		}
	}
}
