// CryptKeeper would decrypt the product's encrypted model bundles. Those bundles are the product's
// own hidden resources, so no working decoder is written here: DecryptBytes refuses and returns
// null, and the stream then fails on its "problem with the asset bundle byte array" path.
using UnityEngine;

namespace PelteTo
{
	public static class CryptKeeper
	{
		public static byte[] DecryptBytes(byte[] bytes, string keyphrase, string name, string salt)
		{
			Debug.LogError("CryptKeeper has no decoder here; " + name + " stays encrypted");
			return null;
		}
	}
}
