using UnityEngine;

namespace PelteTo
{
	/// <summary>
	/// Applies a collection's data to one object of its model when the model is first streamed.
	/// </summary>
	public class InitializeData : MonoBehaviour
	{
		public bool forceActive;
		public CAData data;
		public string id;
		public bool selectable;

		/// <summary>
		/// The object is shown when forceActive or its data says active, else hidden.
		/// </summary>
		public void SetToData(CAData data, string id)
		{
			this.data = data;
			this.id = id;
			gameObject.SetActive(forceActive || data.active);
		}

		/// <summary>
		/// For an object with no data, kept as a scene object only; shown when forceActive.
		/// </summary>
		public void ApplySceneObjectOnly(string id, bool selectable)
		{
			this.id = id;
			this.selectable = selectable;
			if (forceActive)
			{
				gameObject.SetActive(true);
			}
		}
	}
}
