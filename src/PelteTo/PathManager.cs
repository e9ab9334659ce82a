using UnityEngine;

namespace PelteTo
{
	/// <summary>
	/// Where collections are cached locally and fetched from on the web.
	/// </summary>
	public class PathManager : MonoBehaviour
	{
		public static PathManager use;

		public string localModelDirectory;
		public string localDataDirectory;
		public string webModelURL;
		public string webDataURL;

		void Awake()
		{
			use = this;
		}
	}
}
