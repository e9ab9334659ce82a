/*
 * Moves FocusCamera's focus point to the point last hit by a click on anatomy or on a landmark.
 * The move is eased by an iTween value tween whose updates land in tweenVal; a negative tweenVal
 * means no move is running.
 */
using UnityEngine;
using PelteTo;

public class FCam_FocusOnClick : MonoBehaviour 
{
	public float moveSpeed = 0.5f;
	private iTween.EaseType easeType = iTween.EaseType.easeInOutQuad;
	
	private float tweenVal = -1.0f;
	private Vector3 startPos = Vector3.zero;
	private Vector3 endPos = Vector3.zero;
	
	
	void Start () 
	{
		NotificationCenter.DefaultCenter().AddObserver(this, "ClickOnAnatomy");
		NotificationCenter.DefaultCenter().AddObserver(this, "ClickOnLandmark");
	}
	
	void Update () 
	{	
		if (tweenVal < 0f) 
		{
			return;	
		}
		
		FocusCamera.use.focusPoint = Vector3.Lerp(startPos, endPos, tweenVal);
		
		// The component goes idle again only once the tween delivers exactly 1.
		if (tweenVal == 1f) 
		{
			tweenVal = -1f;
		}
	}
	
	void ClickOnAnatomy()
	{
		DoMove();
	}
	
	void ClickOnLandmark()
	{
		DoMove();
	}
	
	private void DoMove()
	{
		// Clicks for which CAButtonType.IsPrimary reports the current touch do not move the focus.
		if (CAButtonType.IsPrimary(UICamera.currentTouchID))
		{
			return;	
		}
		
		startPos = FocusCamera.use.focusPoint;
		endPos = UICamera.lastHit.point;
		
		iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "speed", moveSpeed, "easetype", easeType, "onupdate", "TweeenUpdate"));
	}
	
	void TweeenUpdate(float val)
	{
		tweenVal = val;
	}
}
