/*
 * Holds the signed-in user's id, name and device id as static state and checks ids for validity.
 * LoadFromXml reads userID and userName from an "arfgsiAPI" document. It enables saving and
 * loading only for a positive id with a non-empty name, outside offline debug mode and OEM builds.
 */
using System.Xml;
using System;
using UnityEngine;

public static class UserInformation
{
    public static int id = -1;
    public static string userName = "Anonymous";
    public static string deviceId;
    public static bool canSaveAndLoad;
    public static Backpack backpack;

    public const int INVALID_ID_FROM_COOKIES = 361151;
    public const string INVALID_ID_FROM_COOKIES_STR = "361151";

    /// <summary>
    /// Rejects 0, -1 and INVALID_ID_FROM_COOKIES. Anything else, including other negative numbers,
    /// counts as valid.
    /// </summary>
    public static bool IsValidId(int userId)
    {
        if (userId == 0)
            return false;

        if (userId == -1)
            return false;

        if (userId == INVALID_ID_FROM_COOKIES)
            return false;

        return true;
    }

    public static bool IsValidId(string userId)
    {
        // Compares the text as given, so "00" or " 0" is not rejected.
        if (string.Compare(userId, "0") == 0)
            return false;

        if (string.Compare(userId, "-1") == 0)
            return false;

        if (string.Compare(userId, INVALID_ID_FROM_COOKIES_STR) == 0)
            return false;

        return true;
    }

    public static bool IsValidDeviceId(string deviceId)
    {
        if (string.IsNullOrEmpty(deviceId))
            return false;

        // The comparison ignores case, so "N/A" is rejected too.
        if (string.Compare(deviceId, "n/a", true) == 0)
            return false;

        return true;
    }

    public static void Initialize()
    {
        deviceId = SystemInfo.deviceUniqueIdentifier;
    }

    public static string GetScreenshotId(int saveSlot = -1)
    {
        // Anonymous users get anon_ followed by the device id, which Initialize sets, and id 42
        // gives "42". Id 0 passes this test and returns "0".
        if (id < 0)
            return "anon_" + deviceId;

        return id.ToString();
    }

    public static bool LoadFromXml(string _content)
    {
        Debug.Log("[UserInformation] Loading user information from " + _content);

        XmlNode root = XML.LoadRootXmlNode(_content, "arfgsiAPI");

        if (root == null)
        {
            return false;
        }

        foreach (XmlNode node in root.ChildNodes)
        {
            if (XML.InvalidXmlNode(node, null))
            {
                continue;
            }

            switch (node.Name)
            {
                case "userID":
                    // A failed parse sets id to 0.
                    if (!int.TryParse(node.InnerText.Trim(), out id))
                    {
                        Debug.LogWarning("[UserInformation] Failed to parse user id");
                    }

                    break;

                case "userName":
                    userName = node.InnerText.Trim();
                    break;
            }
        }

        // When this test fails, canSaveAndLoad keeps its earlier value.
        if (id > 0 && userName.Length > 0)
        {
            canSaveAndLoad = (!PartController.DEBUG_OFFLINE_MODE && !OEMManager.IsOEM());
        }

        return true;
    }
}
