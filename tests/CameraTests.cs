/*
 * Drives the focus camera by posting notifications to the shared centre and checks the view it
 * ends on. Each test builds a fresh Scene, posts a transition or an anatomy click, advances
 * simulated time with Run where the move is animated, and reads FocusCamera.use back through
 * AssertView; the last test round-trips a camera root pose through XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using PelteTo;
using UnityEngine;
using Xunit;

// The scene's managers, input and notification centre are statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CameraTests
{
	private static void Post(string name, object data)
	{
		NotificationCenter.DefaultCenter().PostNotification(null, name, data);
	}

	/// <summary>
	/// Wraps a view as the final state of an anatomy transition; doImmediate true asks for a jump
	/// rather than an animated move.
	/// </summary>
	private static TransitionAnatomyState StateTo(FocusCameraData view, bool doImmediate)
	{
		return new TransitionAnatomyState { finalState = new AnatomyState { focusCamData = view }, doImmediate = doImmediate };
	}

	private static void AssertView(Vector3 focus, Quaternion rotation, float distance)
	{
		Quaternion q = FocusCamera.use.focusRotation;
		Assert.True(focus == FocusCamera.use.focusPoint, "focus " + FocusCamera.use.focusPoint);
		// A rotation q equals -q, so the absolute dot product of the two unit quaternions is
		// checked against 1, with 0.99999 left for float error.
		Assert.True(Math.Abs(q.x * rotation.x + q.y * rotation.y + q.z * rotation.z + q.w * rotation.w) > 0.99999f, "rotation " + q.eulerAngles);
		Assert.Equal(distance, FocusCamera.use.distance, 3);
	}

	[Fact]
	public void StateTransitionTakesTwoSecondsAndEndsWithinTheDistanceLimit()
	{
		Scene scene = new Scene("", "", 0);
		Post("DoStateTransition", StateTo(new FocusCameraData(new Vector3(4f, 0f, 8f), Quaternion.Euler(new Vector3(0f, 90f, 0f)), 80f), false));
		// The third half-second frame applies 1 s: halfway, and the saved 80 is held to the limit 50.
		scene.Run(1.5f, 0.5f);
		// Half of each target: focus (4,0,8) gives (2,0,4) and 90 degrees gives 45, matching an
		// ease whose value at mid-run is 0.5.
		AssertView(new Vector3(2f, 0f, 4f), Quaternion.Euler(new Vector3(0f, 45f, 0f)), 30f);
		scene.Run(1f, 0.5f);
		AssertView(new Vector3(4f, 0f, 8f), Quaternion.Euler(new Vector3(0f, 90f, 0f)), 50f);
	}

	[Fact]
	public void ImmediateStateTransitionMovesAtOnce()
	{
		new Scene("", "", 0);
		Post("DoStateTransition", StateTo(new FocusCameraData(new Vector3(1f, 2f, 3f), Quaternion.Euler(new Vector3(10f, 0f, 0f)), 5f), true));
		// No Run: the immediate transition must be applied by the time Post returns.
		AssertView(new Vector3(1f, 2f, 3f), Quaternion.Euler(new Vector3(10f, 0f, 0f)), 5f);
	}

	[Fact]
	public void OnZSpaceTheRollIsCleared()
	{
		Scene scene = new Scene("", "", 0);
		ApplicationVariables.use.hardwarePlatform = ApplicationVariables.HardwarePlatform.zSpace;
		Post("DoStateTransition", StateTo(new FocusCameraData(Vector3.zero, Quaternion.Euler(new Vector3(20f, 40f, 30f)), 10f), false));
		scene.Run(2.5f, 0.5f);
		// The 30-degree roll about z must be gone, with pitch and yaw kept.
		AssertView(Vector3.zero, Quaternion.Euler(new Vector3(20f, 40f, 0f)), 10f);
	}

	[Fact]
	public void CameraTransitionEndsOnTheGivenView()
	{
		Scene scene = new Scene("", "", 0);
		Post("DoCameraTransition", new FocusCameraData(new Vector3(-3f, 1f, 2f), Quaternion.Euler(new Vector3(0f, 0f, 60f)), 20f));
		scene.Run(2.5f, 0.5f);
		AssertView(new Vector3(-3f, 1f, 2f), Quaternion.Euler(new Vector3(0f, 0f, 60f)), 20f);
	}

	[Fact]
	public void ClickWithTheRightButtonSlidesTheFocusToTheHitAndStops()
	{
		Scene scene = new Scene("", "", 0);
		Vector3 hit = new Vector3(3f, 4f, 5f);
		UICamera.lastHit.point = hit;
		// The click with touch id -1 must leave the focus at the origin; only the id -2 click
		// moves it.
		UICamera.currentTouchID = -1;
		Post("ClickOnAnatomy", null);
		scene.Run(3f);
		Assert.True(FocusCamera.use.focusPoint == Vector3.zero, "the left button moved the focus");

		UICamera.currentTouchID = -2;
		Post("ClickOnAnatomy", null);
		scene.Run(1f);
		// Strictly between the start 0 and the hit's 3 after one second, so the focus slides
		// rather than jumps.
		Assert.InRange(FocusCamera.use.focusPoint.x, 0.1f, 2.9f);
		scene.Run(2f);
		Assert.True(FocusCamera.use.focusPoint == hit, "focus " + FocusCamera.use.focusPoint);
		FocusCamera.use.focusPoint = Vector3.zero;
		scene.Run(1f);
		Assert.True(FocusCamera.use.focusPoint == Vector3.zero, "the slide did not stop");
	}

	[Fact]
	public void CameraRootPoseReadBackFromXmlComparesEqual()
	{
		CameraRootData pose = new CameraRootData(new Vector3(0.1f, -2.5e-7f, 1234.567f), Quaternion.Euler(new Vector3(10f, 20f, 30f)));
		XmlSerializer serializer = new XmlSerializer(typeof(CameraRootData));
		StringWriter xml = new StringWriter();
		serializer.Serialize(xml, pose);
		CameraRootData read = (CameraRootData)serializer.Deserialize(new StringReader(xml.ToString()));
		Assert.True(read.Compare(pose));

		// A one-degree turn must make Compare fail, so the equality is not loose enough to pass
		// any pose.
		CameraRootData turned = new CameraRootData(pose.rootPosition, Quaternion.Euler(new Vector3(10f, 20f, 31f)));
		Assert.False(turned.Compare(pose));
	}
}
