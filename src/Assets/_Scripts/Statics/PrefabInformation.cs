/*
 * Keeps a static registry of prefab records keyed by integer id and fills it from two XML sources.
 * LoadPrefabInformationFromXml creates one record per id from a node's attributes.
 * LoadPrefabMountPointOffsets later reads a "Prefabs" document whose Prefab nodes attach named
 * position and rotation offsets to records already in the registry. The registry must therefore be
 * filled before offsets are loaded, because offsets for an id it does not hold are logged and
 * dropped.
 */
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PrefabInformation
{
    public string name;
    public string path;
    /// <summary>
    /// Null until offsets are loaded for this prefab. It is not serialized, so it has to be rebuilt
    /// from XML rather than restored with the record.
    /// </summary>
    [System.NonSerialized]
    public List<PrefabMountPointOffset> mountPoints;
    public int revision = -1;
	
    /// <summary>
    /// Shared by both loaders. An id is added once, and later nodes with the same id get back the
    /// stored record.
    /// </summary>
    public static Dictionary<int, PrefabInformation> prefabs = new Dictionary<int, PrefabInformation>();

    public static PrefabInformation LoadPrefabInformationFromXml(XmlNode _node)
    {
        if(_node.Attributes["id"] == null || _node.Attributes["name"] == null || _node.Attributes["path"] == null || _node.Attributes["revision"] == null)
        {
            return null;
        }

        int prefabId = -1;
        if(!int.TryParse(_node.Attributes["id"].Value, out prefabId) || prefabId < 0)
        {
            Debug.LogWarning("[PartInformation] LoadPrefabInformationFromXml() - Unable to parse prefab index " + _node.Attributes["id"].Value);
        }

        // A repeated id returns the first record as it is, so a second node's name, path and
        // revision are ignored.
        if(prefabs.ContainsKey(prefabId))
        {
            return prefabs[prefabId];
        }

        PrefabInformation prefabInfo = new PrefabInformation();
        prefabInfo.name = _node.Attributes["name"].Value;
        prefabInfo.path = _node.Attributes["path"].Value;
        // TryParse writes its out value even on failure, so an unreadable revision leaves 0 rather
        // than the -1 default.
        if(!int.TryParse(_node.Attributes["revision"].Value, out prefabInfo.revision))
        {
            Debug.LogWarning("[PartInformation] LoadPrefabInformationFromXml() - Unable to parse revision number " + _node.Attributes["revision"].Value);
        }

        prefabs.Add(prefabId, prefabInfo);
        return prefabInfo;
    }

    public static bool LoadPrefabMountPointOffsets(string _content)
    {
        Debug.Log("[PartInformation] Loading gun model parts' offsets from " + _content);
        XmlNode root = XML.LoadRootXmlNode(_content, "Prefabs");
        if(root == null)
        {
            return false;
        }
        foreach(XmlNode prefabNode in root.ChildNodes)
        {
            if(XML.InvalidXmlNode(prefabNode, "Prefab"))
            {
                continue;
            }
            ProcessMountPointOffsetNode(prefabNode);
        }
        return true;
    }

    private static void ProcessMountPointOffsetNode(XmlNode _node)
    {
        int prefabId = -1;
        if(!int.TryParse(_node.Attributes["id"].Value, out prefabId) || prefabId < 0)
        {
            Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Unable to parse prefab index " + _node.Attributes["id"].Value);
            return;
        }

        if(!prefabs.ContainsKey(prefabId))
        {
            Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Unable to find prefab index " + _node.Attributes["id"].Value + " in list of prefab information");
            return;
        }

        PrefabInformation prefabInfo = prefabs[prefabId];
        // Each call replaces the list, so a second Prefab node for the same id discards the
        // offsets loaded for the first.
        prefabInfo.mountPoints = new List<PrefabMountPointOffset>();
        foreach(XmlNode mountPointNode in _node.ChildNodes)
        {
            if(!XML.InvalidXmlNode(mountPointNode, "MountPoint"))
            {
                PrefabMountPointOffset offset = PrefabMountPointOffset.LoadFromXml(mountPointNode);
                if(offset == null)
                {
                    Debug.LogWarning("[PartInformation] ProcessMountPointOffsetNode() - Failed to load mount point offset for : " + prefabId);
                    continue;
                }
                prefabInfo.mountPoints.Add(offset);
            }
        }
    }
}

[System.Serializable]
public class PrefabMountPointOffset
{
    public string name;
    public Vector3 position;
    public Quaternion rotation;

    public PrefabMountPointOffset(string _name)
    {
        name = _name;
    }

    public static PrefabMountPointOffset LoadFromXml(XmlNode _node)
    {
        if(_node.Attributes["name"] == null)
        {
            Debug.LogWarning("[PrefabMountPointOffset] Missing mount point name");
            return null;
        }
        PrefabMountPointOffset offset = new PrefabMountPointOffset(_node.Attributes["name"].Value);
        foreach(XmlNode posNode in _node.ChildNodes)
        {
            if(XML.InvalidXmlNode(posNode, null))
            {
                continue;
            }
            // Children other than Pos and Rot are ignored, and a repeated Pos or Rot overwrites
            // the earlier value.
            switch(posNode.Name)
            {
                case "Pos":
                    offset.position = XML.GetVector3FromNode(posNode);
                    break;
                case "Rot":
                    // Rot holds Euler angles in degrees and is converted here. With no Rot child,
                    // rotation keeps the struct default with all four components zero, not
                    // Quaternion.identity.
                    offset.rotation = Quaternion.Euler(XML.GetVector3FromNode(posNode));
                    break;
            }
        }
        return offset;
    }
}
