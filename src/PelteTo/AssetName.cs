using UnityEngine;

namespace PelteTo
{
	/// <summary>
	/// Names the collection a streamed model belongs to; its objects' ids are "collection/object".
	/// </summary>
	public class AssetName : MonoBehaviour
	{
		public string assetName;

		public string GetID(GameObject go)
		{
			return assetName + "/" + go.name;
		}
	}
}
