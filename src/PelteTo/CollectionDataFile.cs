using System.Collections.Generic;

namespace PelteTo
{
	/// <summary>
	/// A collection's data file, read from XML: data for the model's objects by name.
	/// </summary>
	public class CollectionDataFile
	{
		public List<CAData> objectData = new List<CAData>();
	}

	public class CAData
	{
		public string goName;
		public bool active = true;
	}
}
