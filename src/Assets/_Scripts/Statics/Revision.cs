/*
 * Holds the current revision numbers for parts, rooms, bundles and full guns, read from a
 * "Revision" XML document, plus a persistent clear-cache modifier that is added to each of them
 * when read. LoadRevisionFromXml first restores the modifier from PlayerPrefs and then updates
 * each known revision. A rise in the parts revision, or any change to the modifier through its
 * setter, clears the cached download queries.
 */
using UnityEngine;
using System.Xml;

// database revision numbers
[System.Serializable]
public class Revision
{
    public static int PartRevision{
        // Example: partRevision 5 and modifier 2 give 7, so raising the modifier by one shifts all
        // four public revisions at once.
        get { return partRevision + clearCacheModifier; }
    }
    public static int RoomRevision{
        get { return roomRevision + clearCacheModifier; }
    }
    public static int BundleRevision{
        get { return bundleRevision + clearCacheModifier; }
    }
    public static int FullgunRevision{
        get { return fullgunRevision + clearCacheModifier; }
    }
    private static int partRevision = 1;
    private static int roomRevision = 1;
    private static int bundleRevision = 1;
    private static int fullgunRevision = 1;

    private static ushort clearCacheModifier;
    public static ushort ClearCacheModifier{
        get { return clearCacheModifier; }
        // Stored in PlayerPrefs so that the next LoadRevisionFromXml restores it.
        set {
            clearCacheModifier = value;
            PlayerPrefs.SetInt("clearCacheModifier", clearCacheModifier);
            CachedDownloadRequest.ClearCachedDownloadQueries(); // modifying this value will work the same as modifying the revision number, clearing the cached queries
            Debug.Log("[Revision] clearCacheModifer is now " + clearCacheModifier);
        }
    }

    private static string queryRevisionKey = "query_revision_key";
    private static void SetQueryRevision(int revision)
    {
        // With no stored key, the default -1 makes the first call always clear the cache and store
        // the value. After that, a stored 4 and a new 5 clear the cache and store 5, while 4 or
        // lower does nothing. The raw revision is compared, without the modifier.
        int storedRevision = PlayerPrefs.GetInt(queryRevisionKey, -1);
        if(storedRevision < revision)
        {
            CachedDownloadRequest.ClearCachedDownloadQueries();
            PlayerPrefs.SetInt(queryRevisionKey, revision);
        }
    }

    public static bool LoadRevisionFromXml(string _content)
    {
        // Loaded before the XML so that the public getters include the saved modifier even if
        // parsing fails below.
        clearCacheModifier = (ushort)PlayerPrefs.GetInt("clearCacheModifier", 0);
        Debug.Log("[Revision] Loading revision from " + _content + " clearCacheModifer " + clearCacheModifier);
        XmlNode root = XML.LoadRootXmlNode(_content, "Revision");
        if(root == null)
        {
            return false;
        }

        foreach(XmlNode rev in root.ChildNodes)
        {
            if(XML.InvalidXmlNode(rev, null))
            {
                continue;
            }

            switch(rev.Name)
            {
                case "Rev":
                    // Names other than the four below are ignored, and their revisions stay
                    // unchanged.
                    switch(rev.Attributes["name"].InnerText)
                    {
                        case "Parts":
                            // A failed parse sets the revision to 0. Only the parts revision feeds
                            // SetQueryRevision.
                            int.TryParse(rev.Attributes["revisionNumber"].InnerText, out partRevision);
                            SetQueryRevision(partRevision);
                            Debug.Log("partRevision=" + partRevision);
                            break;
                        case "BundleParts":
                            int.TryParse(rev.Attributes["revisionNumber"].InnerText, out bundleRevision);
                            Debug.Log("bundleRevision=" + bundleRevision);
                            break;
                        case "FullGuns":
                            int.TryParse(rev.Attributes["revisionNumber"].InnerText, out fullgunRevision);
                            Debug.Log("fullgunRevision=" + fullgunRevision);
                            break;
                        case "Rooms":
                            int.TryParse(rev.Attributes["revisionNumber"].InnerText, out roomRevision);
                            Debug.Log("roomRevision=" + roomRevision);
                            break;
                    }
                    break;
            }
        }

        return true;
    }
}
