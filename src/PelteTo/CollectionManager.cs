using UnityEngine;
using System.Collections.Generic;

namespace PelteTo
{
	public class CollectionManager : MonoBehaviour
	{
		public static CollectionManager use;

		/// <summary>
		/// The highest LOD level that collections may stream now.
		/// </summary>
		public int streamLODLevel;

		void Awake()
		{
			use = this;
		}

		/// <summary>
		/// One collection: its bundles and data file, how far its streaming got, and its object data.
		/// </summary>
		public class CACollection
		{
			public string collectionName;
			public CollectionMeta meta = new CollectionMeta();
			public State state = State.init;
			public Dictionary<string, CAData> goDataLookup = new Dictionary<string, CAData>();
			public bool setAllActive;

			public enum State
			{
				init,
				streaming,
				ready,
				failed
			}
		}
	}

	public class CollectionMeta
	{
		public List<CollectionLODAsset> lodAssetBundles = new List<CollectionLODAsset>();
		public string dataFileName;
	}

	public class CollectionLODAsset
	{
		public int lodLevel;
		public string assetBundleFilename;
		public string rootObjectName;
	}
}
