using UnityEngine;
using System.Collections.Generic;

namespace PelteTo
{
	/// <summary>
	/// Hands a newly streamed LOD's meshes to the model root on its first Update, matching the
	/// MeshFilters by object name, then removes the LOD copy and itself. An aborted one, passed by
	/// a newer LOD, only removes them.
	/// </summary>
	public class ApplyHighRes : MonoBehaviour
	{
		public bool abort;
		public Transform lodReference;

		void Update()
		{
			if (!abort)
			{
				Dictionary<string, Mesh> lodMeshes = new Dictionary<string, Mesh>();
				foreach (MeshFilter filter in lodReference.gameObject.GetComponentsInChildren<MeshFilter>())
				{
					if (!lodMeshes.ContainsKey(filter.name))
					{
						lodMeshes.Add(filter.name, filter.sharedMesh);
					}
				}

				foreach (MeshFilter filter in gameObject.GetComponentsInChildren<MeshFilter>())
				{
					Mesh mesh;
					if (lodMeshes.TryGetValue(filter.name, out mesh))
					{
						filter.sharedMesh = mesh;
					}
				}
			}

			Destroy(lodReference.gameObject);
			Destroy(this);
		}
	}
}
