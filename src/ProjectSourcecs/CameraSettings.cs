/*
 * Holds one named camera preset: position, rotation, field of view and optional orbit limits.
 * CreateFromXML builds it from a Settings node. The name attribute is required and the method
 * returns null without it. The fov attribute is optional, and the Position, Rotation and Orbit
 * children replace the defaults. Other children are ignored.
 */
using UnityEngine;
using System.Xml;

public class CameraSettings {
    public string name;
    public Vector3 position = Vector3.zero;
    public Vector3 rotation = Vector3.zero;
    /// <summary>
    /// This default is kept only when the node has no fov attribute, in which case a warning is
    /// logged.
    /// </summary>
    public float fieldOfView = 179.0f;
    public OrbitCameraInfo orbit;

    public CameraSettings() {
    }

    public static CameraSettings CreateFromXML(XmlNode _node) {
        CameraSettings temp = new CameraSettings();

        if (_node.Attributes["name"] == null) {
            Debug.LogWarning("[CameraSettings] Could not find name for camera setting");
            return null;
        }
        temp.name = _node.Attributes["name"].Value;

        if (_node.Attributes["fov"] != null) {
            // InvariantCulture makes "60.5" parse the same on machines whose locale uses a comma
            // decimal separator. float.Parse throws on malformed text.
            temp.fieldOfView = float.Parse(_node.Attributes["fov"].Value, System.Globalization.CultureInfo.InvariantCulture);
        } else {
            Debug.LogWarning("[CameraSettings] Could not find fov for camera setting " + temp.name);
        }

        foreach (XmlNode subNode in _node.ChildNodes) {
            switch (subNode.Name) {
                case "Position":
                    temp.position = XML.GetVector3FromNode(subNode);
                    break;
                case "Rotation":
                    temp.rotation = XML.GetVector3FromNode(subNode);
                    break;
                case "Orbit":
                    temp.orbit = OrbitCameraInfo.CreateFromXML(subNode);
                    break;
            }
        }

        return temp;
    }
}
