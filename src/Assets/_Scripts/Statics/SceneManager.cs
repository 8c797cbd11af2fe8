using UnityEngine;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The platform being built (gun type and its root category) and the loading tips of each platform.
/// </summary>
public static class SceneManager
{
    public static string GunType = "AR15";
    public static string GunRootCategory = "LowerReceiver";

    private static Dictionary<string, List<string>> tips = new Dictionary<string, List<string>>();
    private static int nextTip = 0;

    /// <summary>
    /// Keeps the tips of a platform from its Tips xml (Tips/Tip text="...")
    /// </summary>
    public static bool LoadTipTextFromXML(string _content, string _platform)
    {
        XmlNode root = XML.LoadRootXmlNode(_content, "Tips");
        if (root == null)
        {
            return false;
        }

        List<string> platformTips = new List<string>();
        foreach (XmlNode tipNode in root.ChildNodes)
        {
            if (XML.InvalidXmlNode(tipNode, "Tip") || tipNode.Attributes["text"] == null)
            {
                continue;
            }
            platformTips.Add(tipNode.Attributes["text"].Value);
        }
        tips[_platform] = platformTips;
        Debug.Log("[SceneManager] LoadTipTextFromXML() - " + platformTips.Count + " tips for " + _platform);
        return true;
    }

    /// <summary>
    /// The next tip of the current platform, in turn; empty when it has none
    /// </summary>
    public static string GetNextTip()
    {
        List<string> platformTips;
        if (!tips.TryGetValue(GunType, out platformTips) || platformTips.Count == 0)
        {
            return string.Empty;
        }
        string tip = platformTips[nextTip % platformTips.Count];
        nextTip++;
        return tip;
    }

    /// <summary>
    /// Starts the tips at a new one
    /// </summary>
    public static void ResetNextTip()
    {
        nextTip = Random.Range(0, 1000);
    }
}
