/*
 * Describes an orbit camera pose as pitch, yaw, distance and a pivot offset, and builds one from
 * an XML node. The copy constructor takes the angles and distance but resets the offset, while
 * Clone copies all four fields onto an existing instance. CreateFromXML requires three attributes
 * parsed with the invariant culture and returns null on any missing or bad value; an
 * OffsetPosition child sets the offset.
 */
using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

[System.Serializable]
public class OrbitCameraInfo
{
    /// <summary>
    /// Angles are in degrees as passed to Quaternion.Euler: angleX is pitch and angleY is yaw.
    /// </summary>
    public float angleX;
    public float angleY;
    public float distance;
    public Vector3 positionOffset;

    public OrbitCameraInfo()
    {
        angleX = 0.0f;
        angleY = 0.0f;
        distance = 0.0f;
        positionOffset = new Vector3(0, 0, 0);
    }

    public OrbitCameraInfo(OrbitCameraInfo _orbitInfo)
    {
        angleX = _orbitInfo.angleX;
        angleY = _orbitInfo.angleY;
        distance = _orbitInfo.distance;

        //Position offset not cloned
        positionOffset = new Vector3(0, 0, 0);
    }

    public void Clone(OrbitCameraInfo _orbitInfo)
    {
        angleX = _orbitInfo.angleX;
        angleY = _orbitInfo.angleY;
        distance = _orbitInfo.distance;

        positionOffset = new Vector3(_orbitInfo.positionOffset.x, _orbitInfo.positionOffset.y, _orbitInfo.positionOffset.z);
    }
    
    public static OrbitCameraInfo CreateFromXML(XmlNode _node)
    {
        OrbitCameraInfo orbitInfo = new OrbitCameraInfo();

        if (_node.Attributes["angleX"] == null || _node.Attributes["angleY"] == null || _node.Attributes["distance"] == null)
        {
            Debug.LogWarning("[OrbitCameraInfo] Could not find required information for orbit camera info");
            return null;
        }

        string dataValue = _node.Attributes["angleX"].Value;
        // The invariant culture makes "1.5" parse the same under any locale; the Float style
        // allows a sign, a decimal point and an exponent.
        if (!float.TryParse(dataValue, NumberStyles.Float, CultureInfo.InvariantCulture, out orbitInfo.angleX))
        {
            Debug.LogWarning("[OrbitCameraInfo] Failed to parse value (" + dataValue + ")");
            return null;
        }

        dataValue = _node.Attributes["angleY"].Value;
        if (!float.TryParse(dataValue, NumberStyles.Float, CultureInfo.InvariantCulture, out orbitInfo.angleY))
        {
            Debug.LogWarning("[OrbitCameraInfo] Failed to parse value (" + dataValue + ")");
            return null;
        }

        dataValue = _node.Attributes["distance"].Value;
        if (!float.TryParse(dataValue, NumberStyles.Float, CultureInfo.InvariantCulture, out orbitInfo.distance))
        {
            Debug.LogWarning("[OrbitCameraInfo] Failed to parse value (" + dataValue + ")");
            return null;
        }

        // If several OffsetPosition children exist, the last one wins.
        foreach (XmlNode node in _node.ChildNodes)
        {
            if (node.Name.Equals("OffsetPosition"))
                orbitInfo.positionOffset = XML.GetVector3FromNode(node);
        }

        return orbitInfo;
    }
}
