// Starts the scene as the Unity player would: builds it from the command line, streams the
// collection and prints its model, clicks a point with the right button, then moves the camera to
// a saved view.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using PelteTo;

public static class Example
{
	/// <summary>
	/// Exits 2 on a wrong argument count, 1 when the collection did not end ready, and 0 otherwise.
	/// </summary>
	public static int Main(string[] args)
	{
		if (args.Length != 7)
		{
			Console.Error.WriteLine("usage: example <webURL> <localFolder> <collection> <dataFile> <lod0[,lod1...]> <x,y,z> <x,y,z,pitch,yaw,roll,distance>");
			return 2;
		}
		string[] lodFiles = args[4].Split(',');
		// The stream level is the last LOD index, so every listed LOD streams: "a,b" gives level
		// 1. A lower level would hold the higher LODs back.
		Scene scene = new Scene(args[0], args[1], lodFiles.Length - 1);
		scene.AddCollection(args[2], args[3], lodFiles);
		scene.Stream();

		// The model is printed only when the collection ended ready.
		bool ready = scene.collection.state == CollectionManager.CACollection.State.ready;
		Console.WriteLine("Collection " + args[2] + ": " + scene.collection.state + " (" + scene.Feedback() + ")");
		for (int i = 0; ready && i < scene.collectionRoot.childCount; i++)
		{
			Print(scene.collectionRoot.GetChild(i), "");
		}

		// Only the right button (-2) moves the focus. A left click (-1) leaves it alone.
		UICamera.currentTouchID = -2;
		UICamera.lastHit.point = Utilities.StringToVector(args[5]);
		NotificationCenter.DefaultCenter().PostNotification(scene.focusCamera, "ClickOnAnatomy", null);
		// Three seconds gives the slide enough time to reach the hit point.
		scene.Run(3f);
		Console.WriteLine("Focus point after the click: " + FocusCamera.use.focusPoint);

		// Invariant culture keeps '.' as the decimal point, since ',' already separates the
		// values. At least seven values are needed: "0,0,0,10,90,0,30" gives the origin, Euler(10,
		// 90, 0) and distance 30.
		float[] view = args[6].Split(',').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
		TransitionAnatomyState transition = new TransitionAnatomyState();
		transition.finalState = new AnatomyState();
		transition.finalState.focusCamData = new FocusCameraData(new Vector3(view[0], view[1], view[2]), Quaternion.Euler(new Vector3(view[3], view[4], view[5])), view[6]);
		NotificationCenter.DefaultCenter().PostNotification(scene.focusCamera, "DoStateTransition", transition);
		// The transition takes two seconds, and its distance is held to the camera's limit.
		scene.Run(3f);
		Console.WriteLine("View after the transition: focus " + FocusCamera.use.focusPoint + ", rotation " + FocusCamera.use.focusRotation.eulerAngles + ", distance " + FocusCamera.use.distance.ToString(CultureInfo.InvariantCulture));

		return ready ? 0 : 1;
	}

	/// <summary>
	/// Prints depth first, with names joined by '/'. A missing InitializeData or MeshFilter prints
	/// as "-".
	/// </summary>
	private static void Print(Transform t, string path)
	{
		path += t.name;
		InitializeData data = t.GetComponent<InitializeData>();
		MeshFilter filter = t.GetComponent<MeshFilter>();
		Console.WriteLine("  {0}  id={1}  active={2}  mesh={3}", path, data != null ? data.id : "-", t.gameObject.activeSelf, filter != null ? filter.sharedMesh.name : "-");
		for (int i = 0; i < t.childCount; i++)
		{
			Print(t.GetChild(i), path + "/");
		}
	}
}
