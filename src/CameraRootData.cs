/*
 * Holds a camera root pose as a Unity position and rotation. Each value is exposed to
 * XmlSerializer as a string element, so XML reads and writes go through the Utilities converters
 * while code works with the Vector3 and Quaternion fields directly.
 */
using UnityEngine;
using System.Xml.Serialization;
using PelteTo;

[System.Serializable]
public class CameraRootData
{
    [XmlIgnore]
    public Vector3 rootPosition = Vector3.zero;
    [XmlIgnore]
    public Quaternion rootRotation = Quaternion.identity;
    
    /// <summary>
    /// Setting this during deserialization overwrites rootPosition; the getter rebuilds the string
    /// on every read.
    /// </summary>
    [XmlElement("rootPosition")]
    public string positionXml
    {
        get
        {
            return Utilities.VectorToString(rootPosition);
        }
        set
        {
            rootPosition = Utilities.StringToVector(value);
        }
    }
    [XmlElement("rootRotation")]
    public string rotationXml
    {
        get
        {
            return Utilities.QuatToString(rootRotation);
        }
        set
        {
            rootRotation = Utilities.StringToQuat(value);
        }
    }
    
    /// <summary>
    /// XmlSerializer needs a public parameterless constructor; this one leaves the zero position
    /// and identity rotation.
    /// </summary>
    public CameraRootData()
    {
     
    }
    
    public CameraRootData(Transform t)
    {
        rootPosition = t.position;
        rootRotation = t.rotation;
    }
    
    public CameraRootData(Vector3 iPos, Quaternion iRot)
    {
        rootPosition = iPos;
        rootRotation = iRot;
    }
    
    public CameraRootData Copy()
    {
        return new CameraRootData(rootPosition, rootRotation);
    }
	
	/// <summary>
	/// Uses Unity's approximate == on both fields, so nearly equal poses compare true; a null
	/// argument throws.
	/// </summary>
	public bool Compare(CameraRootData compareTo)
	{
		if (compareTo.rootPosition != rootPosition)
        {
            return false;
        }
        if (compareTo.rootRotation != rootRotation)
        {
            return false;
        }	
		
		return true;
	}
    
    public void Set(CameraRootData data)
    {
        rootPosition = data.rootPosition;
        rootRotation = data.rootRotation;
    }
}
