using UnityEngine;

namespace PelteTo
{
	/// <summary>
	/// The camera's view: a focus point, a rotation about it and a distance from it.
	/// </summary>
	public class FocusCamera : MonoBehaviour
	{
		public static FocusCamera use;

		public Vector3 focusPoint = Vector3.zero;
		public Quaternion focusRotation = Quaternion.identity;
		public float distance = 10f;
		public float minDistance = 1f;
		public float maxDistance = 50f;

		public FocusCameraData focusCameraData
		{
			get { return new FocusCameraData(focusPoint, focusRotation, distance); }
			set
			{
				focusPoint = value.focusPos;
				focusRotation = value.focusRot;
				distance = value.distance;
			}
		}

		void Awake()
		{
			use = this;
		}

		public void SetDistance(float newDistance, bool clamp)
		{
			distance = clamp ? Mathf.Clamp(newDistance, minDistance, maxDistance) : newDistance;
		}

		/// <summary>
		/// Brings a saved view's distance within this camera's limits.
		/// </summary>
		public FocusCameraData UpdateData(FocusCameraData data)
		{
			data.distance = Mathf.Clamp(data.distance, minDistance, maxDistance);
			return data;
		}
	}

	/// <summary>
	/// A saved view of the focus camera.
	/// </summary>
	public class FocusCameraData
	{
		public Vector3 focusPos;
		public Quaternion focusRot;
		public float distance;

		public FocusCameraData(Vector3 focusPos, Quaternion focusRot, float distance)
		{
			this.focusPos = focusPos;
			this.focusRot = focusRot;
			this.distance = distance;
		}

		public FocusCameraData Copy()
		{
			return new FocusCameraData(focusPos, focusRot, distance);
		}
	}
}
