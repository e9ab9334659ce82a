/*
 * Animates FocusCamera between two FocusCameraData states over two seconds in response to
 * notifications. DoStateTransition and DoCameraTransition pick the start and finish states and
 * raise the DoTransition flag. Update then interpolates focus point, rotation and distance each
 * frame until progress reaches 1.
 */
using UnityEngine;
using PelteTo;

public class FC_Transition : MonoBehaviour 
{
	private FocusCameraData startState;
	private FocusCameraData finishState;
	
	private float tweenVal = -1.0f;
	private bool DoTransition = false;
	private iTween.EaseType easeType = iTween.EaseType.easeInOutQuad;
	
	private float currentTime;
	
	private Quaternion currentRot;
	
	void Start()
	{
		NotificationCenter.DefaultCenter().AddObserver(this,"DoStateTransition");	
		NotificationCenter.DefaultCenter().AddObserver(this, "DoCameraTransition");
	}
	
	void Update () 
	{
		
		if (!DoTransition) 
		{
			return;	
		}

		// Progress is linear in elapsed time: at currentTime 1s, tweenVal is 0.5. The Lerp calls
		// clamp anything past 1, so the last frame lands exactly on finishState.
		tweenVal = currentTime / 2f;
		
		FocusCamera.use.focusPoint = Vector3.Lerp(startState.focusPos, finishState.focusPos, tweenVal);
		
		currentRot = Quaternion.Lerp(startState.focusRot, finishState.focusRot, tweenVal);
		// On zSpace the roll (z Euler angle) is dropped from the interpolated rotation.
		if (ApplicationVariables.use.hardwarePlatform == ApplicationVariables.HardwarePlatform.zSpace)
		{
			Vector3 euler = currentRot.eulerAngles;
			euler.z = 0f;
			FocusCamera.use.focusRotation = Quaternion.Euler(euler);
		}
		else
		{
			FocusCamera.use.focusRotation = currentRot;
		}
		
		float currentDistance = Mathf.Lerp(startState.distance, finishState.distance, tweenVal);
		FocusCamera.use.SetDistance(currentDistance, true);
		
		currentTime += Time.deltaTime;
		
		// This check comes after the values are applied, so the frame whose tweenVal reaches 1 is
		// still drawn at the finish state.
		if (tweenVal >= 1f) 
		{
			DoTransition = false;	
		}
	}
	
	void DoStateTransition(Notification notification)
	{
        TransitionAnatomyState stateData = (TransitionAnatomyState)notification.data;

        finishState = FocusCamera.use.UpdateData(stateData.finalState.focusCamData.Copy());
        // With doImmediate the camera data is replaced at once and no animation runs; otherwise
        // the current camera data becomes the start and timing restarts from zero.
        if (stateData.doImmediate)
        {
            FocusCamera.use.focusCameraData = finishState;
        } else //next handle transition
        {
            startState = FocusCamera.use.focusCameraData;
            
            currentTime = 0f;
            
            DoTransition = true;
        }
	}
    
    void DoCameraTransition(Notification notification)
    {
        startState = FocusCamera.use.focusCameraData;
        finishState = (FocusCameraData)notification.data;
        float transitionTime = 2.0f;
        
        currentTime = 0f;
        
        DoTransition = true;
        
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", transitionTime, "easetype", easeType, "onupdate", "TweeenUpdate"));
    }
	
	/// <summary>
	/// Stores the eased value that iTween reports on each update of the camera tween.
	/// </summary>
	void TweeenUpdate(float percent)
	{
		tweenVal = percent;
	}
}
