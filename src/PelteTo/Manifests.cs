using System.Collections.Generic;

namespace PelteTo
{
	/// <summary>
	/// The model of each collection whose model is named otherwise.
	/// </summary>
	public static class DataManifest
	{
		private static readonly Dictionary<string, string> modelNames = new Dictionary<string, string>();

		public static string GetModelName(string collectionName)
		{
			string modelName;
			return modelNames.TryGetValue(collectionName, out modelName) ? modelName : collectionName;
		}
	}

	/// <summary>
	/// The file of each model whose file is named otherwise.
	/// </summary>
	public static class ModelManifest
	{
		private static readonly Dictionary<string, string> filenames = new Dictionary<string, string>();

		public static string GetFilename(string modelName)
		{
			string filename;
			return filenames.TryGetValue(modelName, out filename) ? filename : modelName;
		}
	}
}
