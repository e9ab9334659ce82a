using UnityEngine;

namespace PelteTo
{
	public class ProductManager : MonoBehaviour
	{
		public static ProductManager use;

		public string assetBundleExtention = ".unity3d";

		/// <summary>
		/// Set when the product's bundles are encrypted; empty, they load as they are.
		/// </summary>
		public string assetKeyphrase = string.Empty;

		public Product product = Product.Collections;

		public enum Product
		{
			Collections,
			FullBody
		}

		void Awake()
		{
			use = this;
		}
	}
}
