/*
 * Keeps a user's owned part ids and numbered saved-gun slots, and moves them to and from the
 * server as XML and form posts. DownloadBackpack fetches the user's data, and LoadFromXml parses
 * it into a fresh Backpack that replaces UserInformation.backpack. ownedPartIds is the list being
 * edited, while originalOwnedPartIds is the copy last loaded or saved. OwnedPartsNeedToBeSaved
 * compares the two, so SavedOwnedLists and ShareCurrentGun upload parts only when they differ.
 * ShareCurrentGun posts the current gun and, for a slot save, stores the returned entry in
 * savedGuns; the LoadSavedGun methods start a GunModel download. Most static members act on
 * UserInformation.backpack and run as coroutines hosted by ModeManager or WebUtils.singleton.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

#pragma warning disable 219
public class Backpack {
    public delegate void UploadFinishedCallback(bool _result);
    public delegate void UploadScreenshotCallback(string _screenshotLocation);
    /// <summary>
    /// The callback receives the GUID returned by the server, or null when the save failed or no
    /// valid GUID came back. The share methods discard its bool result.
    /// </summary>
    public delegate bool SaveFinishedCallback(string _guid);

    private const string loadSceneName = "Load_Scene";

    /// <summary>
    /// Keyed by save-slot index. Entries loaded from XML always have index &gt; 0, because
    /// GetSavedGunsFromXml rejects the rest.
    /// </summary>
    private Dictionary<int, SavedGunInformation> savedGuns = new Dictionary<int, SavedGunInformation>();
    public List<int> ownedPartIds = new List<int>();
    public List<int> originalOwnedPartIds = new List<int>();
    /// <summary>
    /// ownedPartIds is the source of truth that gets saved. ownedParts is a cache of resolved
    /// PartInformation objects and stays null until AddOwnedPart or UpdateOwnedPartList creates it.
    /// </summary>
    public List<PartInformation> ownedParts;

    public Backpack() {
    }

    public bool OwnsPart(PartInformation _partInfo) {
        if (_partInfo != null) {
            return ownedPartIds.Contains(_partInfo.id);
        } else {
            return false;
        }
    }

    /// <summary>
    /// Negative ids are ignored. If the object is already in ownedParts, the method returns before
    /// touching the id list. The id is added only if it is absent, so repeated adds never duplicate
    /// it.
    /// </summary>
    public void AddOwnedPart(PartInformation _partInfo) {
        if (_partInfo == null || _partInfo.id < 0) {
            return;
        }

        if (ownedParts == null) {
            ownedParts = new List<PartInformation>();
        }

        if (ownedParts.Contains(_partInfo)) {
            return;
        }

        ownedParts.Add(_partInfo);
        if (!ownedPartIds.Contains(_partInfo.id)) {
            ownedPartIds.Add(_partInfo.id);
        }
    }

    /// <summary>
    /// List.Remove drops only the first matching id. AddOwnedPart never adds an id twice, so that
    /// removes it completely in the usual case.
    /// </summary>
    public void RemoveOwnedPart(PartInformation _partInfo) {
        if (_partInfo == null || _partInfo.id < 0) {
            return;
        }

        if (ownedParts != null && ownedParts.Contains(_partInfo)) {
            ownedParts.Remove(_partInfo);
        }

        if (ownedPartIds.Contains(_partInfo.id)) {
            ownedPartIds.Remove(_partInfo.id);
        }
    }

    /// <summary>
    /// Rebuilds the cache from ownedPartIds. Ids for which GetPartInformation returns null are
    /// skipped, so ownedParts can end up shorter than ownedPartIds.
    /// </summary>
    public void UpdateOwnedPartList() {
        if (ownedParts == null) {
            ownedParts = new List<PartInformation>();
        } else {
            ownedParts.Clear();
        }

        foreach (int partId in ownedPartIds) {
            PartInformation partInfo = PartInformation.GetPartInformation(partId);
            if (partInfo != null) {
                ownedParts.Add(partInfo);
            }
        }
    }

    /// <summary>
    /// Order is ignored. For example, original [3,5] against owned [5,3] has equal counts and every
    /// id found, so it returns false. Original [3,5] against owned [3,7] fails to find 5 and
    /// returns true.
    /// </summary>
    public bool OwnedPartsNeedToBeSaved() {
        if (ownedPartIds.Count != originalOwnedPartIds.Count) {
            return true;
        }
        foreach (int partId in originalOwnedPartIds) {
            if (!ownedPartIds.Contains(partId)) {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Both getters return null for a slot that has no entry, rather than throwing.
    /// </summary>
    public string GetSavedGunName(int _index) {
        if (!savedGuns.ContainsKey(_index)) {
            return null;
        }

        return savedGuns[_index].name;
    }

    public string GetSavedGunGUID(int _index) {
        if (!savedGuns.ContainsKey(_index)) {
            return null;
        }

        return savedGuns[_index].guid;
    }

    /// <summary>
    /// An unknown index does nothing. Otherwise the order is: close the load dialog, show the
    /// downloading scene, start the download coroutine, and publish the gun as
    /// GunModel.downloadingGun. Only then is the DownloadingSavedGun event raised, so the handler
    /// can find the gun.
    /// </summary>
    public void LoadSavedGunFromIndex(int _index) {
        if (!savedGuns.ContainsKey(_index)) {
            return;
        }
        Debug.Log("[Backpack] LoadSavedGunFromIndex " + _index);

        SavedGunInformation gunInformation = savedGuns[_index];

        CloseLoadDialog();
        UIManager.DisplayDownloadingScene(true, false);

        GunModel downloadGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
        downloadGun.name = gunInformation.name;
        ModeManager.Coroutine(downloadGun.DownloadSavedGun(gunInformation.xmlNode, false));
        GunModel.downloadingGun = downloadGun;

        ModeManager.ProcessEvent("DownloadingSavedGun", null, null);
    }

    /// <summary>
    /// Follows the same sequence as LoadSavedGunFromIndex but downloads by GUID and names the gun
    /// "Shared Gun". The GUID is passed on without being checked here.
    /// </summary>
    public static void LoadSavedGunFromGUID(string _guid) {
        Debug.Log("[Backpack] LoadSavedGunFromGUID " + _guid);

        CloseLoadDialog();

        UIManager.DisplayDownloadingScene(true, false);
        GunModel downloadGun = GunModel.CreateInstance(SceneManager.GunType, SceneManager.GunRootCategory);
        downloadGun.name = "Shared Gun";
        ModeManager.Coroutine(downloadGun.DownloadSavedGunFromGUID(_guid));
        GunModel.downloadingGun = downloadGun;

        ModeManager.ProcessEvent("DownloadingSavedGun", null, null);
    }

    /// <summary>
    /// Does nothing for users who cannot save, or when the owned list matches the last synced copy.
    /// Otherwise it starts an upload with the uploading scene shown and no callback.
    /// </summary>
    public static void SavedOwnedLists() {
        if (!UserInformation.canSaveAndLoad) {
            return;
        }

        if (UserInformation.backpack.OwnedPartsNeedToBeSaved()) {
            ModeManager.Coroutine(UserInformation.backpack.SaveOwnedLists(true, null));
        }
    }

    /// <summary>
    /// A null callback exits before any capture is done.
    /// </summary>
    public static IEnumerator UploadScreenshot(UploadScreenshotCallback _callback, string _shareGUID) {
        if (_callback == null) {
            yield break;
        }

        // Waiting for the end of the frame lets ReadPixels copy the finished frame from the
        // screen.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();
        byte[] bytes = tex.EncodeToPNG();
        // The texture is destroyed once the PNG bytes are taken, because only the byte array is
        // passed on.
        Object.Destroy(tex);

        ModeManager.Coroutine(UploadScreenshotToWeb(_callback, bytes, _shareGUID));
    }

    /// <summary>
    /// Builds a form with the PNG under "image" and a share message that includes WebUtils.ShareURL
    /// for the GUID. It then reports "FINISHED" to the callback, which must not be null here
    /// because it is invoked without a check.
    /// </summary>
    public static IEnumerator UploadScreenshotToWeb(UploadScreenshotCallback _callback, byte[] bytes, string _shareGUID) {
        string shareLocation = "share";

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddBinaryData("image", bytes, "test.png");
        wwwForm.AddField("message", "Check out my build in @GUNSTRUCTION.\nThe Ultimate 3D Firearm Configurator.:\n" + WebUtils.ShareURL(_shareGUID));

        _callback("FINISHED");
        yield return false;
    }

    /// <summary>
    /// Unlike ShareCurrentGun, this variant does not sync owned parts and sends no slot, user id or
    /// user name. The form carries only the gun data. _index and _saveName appear only in the log.
    /// </summary>
    public static IEnumerator ShareCurrentGun_iOS(SaveFinishedCallback _callback = null, int _index = -1, string _saveName = null) {
        Debug.Log("[Backpack] ShareCurrentGun " + _index + " with name " + _saveName);

        UIManager.DisplayUploadingScene(true);

        WWWForm form = new WWWForm();
        bool userSave = false;
        GunModel.currentGun.AddFormData(form, userSave);

        DownloadRequest request = WebUtils.SaveGunQuery(form);
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        string generatedGuid = null;

        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogWarning("[Backpack] ShareCurrentGun Failed to save specified gun: " + request.error);

        } else {
            Debug.Log("[Backpack] ShareCurrentGun save query Result:\n" + request.Text);

            XmlNode savedGunNode = null;
            // The GUID comes from the first valid SavedGun child of the SavedGuns root; any later
            // children are ignored.
            XmlNode rootNode = XML.LoadRootXmlNode(request.Text, "SavedGuns");
            if (rootNode != null) {
                foreach (XmlNode node in rootNode.ChildNodes) {
                    if (XML.InvalidXmlNode(node, "SavedGun")) {
                        continue;
                    }

                    savedGunNode = node;
                    break;
                }

                if (savedGunNode != null) {
                    SavedGunInformation savedGunInfo = new SavedGunInformation(savedGunNode);
                    generatedGuid = savedGunInfo.guid;

                    if (userSave) {
                        UserInformation.backpack.savedGuns[_index] = savedGunInfo;
                    }
                }
            }
        }

        // The uploading scene is hidden and the callback is invoked on both success and failure.
        // On failure, or when no valid GUID is found, the callback receives null.
        UIManager.DisplayUploadingScene(false);

        if (_callback != null) {
            _callback(generatedGuid);
        }
    }

    /// <summary>
    /// If the owned parts changed, this first waits for SaveOwnedLists to finish, with no extra
    /// scene, before the gun is posted.
    /// </summary>
    public static IEnumerator ShareCurrentGun(SaveFinishedCallback _callback = null, int _index = -1, string _saveName = null) {
        Debug.Log("[Backpack] ShareCurrentGun " + _index + " with name " + _saveName);

        UIManager.DisplayUploadingScene(true);

        if (UserInformation.canSaveAndLoad) {
            if (UserInformation.backpack.OwnedPartsNeedToBeSaved()) {
                yield return ModeManager.Coroutine(UserInformation.backpack.SaveOwnedLists(false));
            }
        }

        WWWForm form = new WWWForm();
        bool userSave = false;
        // A slot save needs a non-negative index, a name and canSaveAndLoad. For example, _index 2
        // with "My AR" sends saveSlot=2 and the escaped name, and the returned entry is stored at
        // savedGuns[2].
        if (_index >= 0 && _saveName != null && UserInformation.canSaveAndLoad) {
            form.AddField("saveSlot", _index);
            form.AddField("saveName", WWW.EscapeURL(_saveName));
            userSave = true;
        }
        if (UserInformation.canSaveAndLoad) {
            form.AddField("userId", UserInformation.id);
            form.AddField("userName", WWW.EscapeURL(UserInformation.userName));
        }
        GunModel.currentGun.AddFormData(form, userSave);

        DownloadRequest request = WebUtils.SaveGunQuery(form);
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        string generatedGuid = null;

        if (!string.IsNullOrEmpty(request.error)) {
            Debug.LogWarning("[Backpack] ShareCurrentGun Failed to save specified gun: " + request.error);

        } else {
            Debug.Log("[Backpack] ShareCurrentGun save query Result:\n" + request.Text);

            XmlNode savedGunNode = null;
            XmlNode rootNode = XML.LoadRootXmlNode(request.Text, "SavedGuns");
            if (rootNode != null) {
                foreach (XmlNode node in rootNode.ChildNodes) {
                    if (XML.InvalidXmlNode(node, "SavedGun")) {
                        continue;
                    }

                    savedGunNode = node;
                    break;
                }

                if (savedGunNode != null) {
                    SavedGunInformation savedGunInfo = new SavedGunInformation(savedGunNode);
                    generatedGuid = savedGunInfo.guid;

                    if (userSave) {
                        // The indexer overwrites any entry already in that slot, whereas
                        // Dictionary.Add would throw.
                        UserInformation.backpack.savedGuns[_index] = savedGunInfo;
                    }
                }
            }
        }

        UIManager.DisplayUploadingScene(false);

        if (_callback != null) {
            _callback(generatedGuid);
        }
    }

    /// <summary>
    /// Users who cannot save get an empty Backpack. Otherwise a request error or unparsable XML
    /// keeps the existing backpack, and a null backpack is replaced with an empty one, so
    /// UserInformation.backpack is never left null after this runs.
    /// </summary>
    public static IEnumerator DownloadBackpack(bool _showDownloadingScene = false) {
        Debug.Log("[Backpack] DownloadBackpack");

        if (!UserInformation.canSaveAndLoad) {
            UserInformation.backpack = new Backpack();
            yield break;
        }

        if (_showDownloadingScene) {
            UIManager.DisplayDownloadingScene(true, false);
        }

        if (UserInformation.canSaveAndLoad) {

            DownloadRequest request = WebUtils.UserLoadQuery();

            // A null request skips the wait and falls through to the null-backpack fallback.
            if (request != null) {
                yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

                if (string.IsNullOrEmpty(request.error)) {
                    Backpack newBackpack = LoadFromXml(request.Text);
                    if (newBackpack != null) {
                        UserInformation.backpack = newBackpack;
                    } else {
                        Debug.LogError("[MainMenuMode] Failed to load user saved from database");
                    }
                } else {
                    Debug.LogError("[MainMenuMode] Failed to load user saved information from the web " + request.error);
                }
            }

            if (UserInformation.backpack == null) {
                UserInformation.backpack = new Backpack();
            }
        }

        if (_showDownloadingScene) {
            UIManager.DisplayDownloadingScene(false, false);
        }
    }

    /// <summary>
    /// Field names follow the 1-based list position, and ids of zero or less are skipped while
    /// numParts still counts them. For example, [12, 0, 40] sends numParts=3, part_00001=12 and
    /// part_00003=40.
    /// </summary>
    public IEnumerator SaveOwnedLists(bool _showUploadingScene = false, UploadFinishedCallback _callback = null) {
        Debug.Log("[Backpack] SaveOwnedLists");

        if (!UserInformation.canSaveAndLoad) {
            yield break;
        }

        if (_showUploadingScene) {
            UIManager.DisplayUploadingScene(true);
        }

        WWWForm form = new WWWForm();
        form.AddField("userId", UserInformation.id);
        form.AddField("userName", UserInformation.userName);
        form.AddField("numParts", ownedPartIds.Count);
        for (int i = 0; i < ownedPartIds.Count; i++) {
            int ownedId = ownedPartIds[i];
            if (ownedId <= 0) {
                continue;
            }

            // "D5" zero-pads the position to five digits, so position 7 becomes "00007".
            string indexStr = (i + 1).ToString("D5");
            form.AddField("part_" + indexStr, ownedId);
        }

        DownloadRequest request = WebUtils.SaveOwnedQuery(form);
        yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());

        bool result = false;
        if (string.IsNullOrEmpty(request.error)) {
            // The synced copy is updated only after a successful request, so
            // OwnedPartsNeedToBeSaved returns false until the next edit. After an error it still
            // reports changes, and the callback receives false.
            originalOwnedPartIds.Clear();
            foreach (int ownedId in ownedPartIds) {
                originalOwnedPartIds.Add(ownedId);
            }
            result = true;
        } else {
            Debug.LogWarning("[Backpack] SaveOwnedLists Failed to save: " + request.error);
        }

        if (_showUploadingScene) {
            UIManager.DisplayUploadingScene(false);
        }

        if (_callback != null) {
            _callback(result);
        }
    }

    /// <summary>
    /// Returns null when there is no Backpack root, so the caller can keep its current backpack.
    /// Children other than SavedGuns and OwnedParts are ignored.
    /// </summary>
    public static Backpack LoadFromXml(string _content) {
        Debug.Log("[Backpack] Loading backpack from " + _content);

        XmlNode backpackNode = XML.LoadRootXmlNode(_content, "Backpack");
        if (backpackNode == null) {
            return null;
        }

        Backpack tempBackpack = new Backpack();
        foreach (XmlNode node in backpackNode.ChildNodes) {
            if (XML.InvalidXmlNode(node, null)) {
                continue;
            }

            switch (node.Name) {
                case "SavedGuns":
                    tempBackpack.GetSavedGunsFromXml(node);
                    break;
                case "OwnedParts":
                    tempBackpack.LoadOwnedPartsFromXml(node);
                    break;
            }
        }

        return tempBackpack;
    }

    /// <summary>
    /// Dictionary.Add throws if two SavedGun nodes share the same index. Entries whose index is
    /// missing or not above zero are left out.
    /// </summary>
    private void GetSavedGunsFromXml(XmlNode _node) {
        foreach (XmlNode node in _node.ChildNodes) {
            if (XML.InvalidXmlNode(node, "SavedGun")) {
                continue;
            }

            SavedGunInformation gunInformation = new SavedGunInformation(node);
            if (gunInformation != null && gunInformation.index > 0) {
                savedGuns.Add(gunInformation.index, gunInformation);
            }
        }
    }

    /// <summary>
    /// Part nodes without an id are skipped, and ids that are non-numeric or negative are logged
    /// and dropped. Snapshotting the result into originalOwnedPartIds makes a freshly loaded
    /// backpack report nothing to save.
    /// </summary>
    private void LoadOwnedPartsFromXml(XmlNode _node) {
        foreach (XmlNode node in _node.ChildNodes) {
            if (XML.InvalidXmlNode(node, "Part")) {
                continue;
            }

            if (node.Attributes["id"] == null) {
                continue;
            }

            int ownedId = -1;
            if (int.TryParse(node.Attributes["id"].Value, out ownedId) && ownedId >= 0) {
                ownedPartIds.Add(ownedId);
            } else {
                Debug.LogWarning("[Backpack] Failed to load owned part with id: " + node.Attributes["id"].Value);
            }
        }

        originalOwnedPartIds.Clear();
        foreach (int ownedId in ownedPartIds) {
            originalOwnedPartIds.Add(ownedId);
        }
    }

    /// <summary>
    /// Collects part ids from the Parts children of every saved gun's XML. Ids repeated within or
    /// across guns are kept, so the list can hold duplicates.
    /// </summary>
    public List<int> GetSavedGunsPartIds() {
        List<int> ids = new List<int>();
        foreach (SavedGunInformation savedInfo in savedGuns.Values) {
            foreach (XmlNode node in savedInfo.xmlNode.ChildNodes) {
                if (XML.InvalidXmlNode(node, "Parts")) {
                    continue;
                }

                foreach (XmlNode partNode in node.ChildNodes) {
                    if (partNode.Attributes["id"] == null) {
                        continue;
                    }

                    int ownedId = -1;
                    if (int.TryParse(partNode.Attributes["id"].Value, out ownedId) && ownedId >= 0) {
                        ids.Add(ownedId);
                    } else {
                        Debug.LogWarning("[Backpack] Failed to load saved gun part id: " + partNode.Attributes["id"].Value);
                    }
                }
            }
        }
        return ids;
    }

    public static void DisplayLoadDialog() {
        UIManager.LoadScene(loadSceneName, true, false);
    }

    public static void CloseLoadDialog() {
        UIManager.UnloadScene(loadSceneName);
    }

    private class SavedGunInformation {
        public string name;
        public string guid;
        public int index = -1;
        public XmlNode xmlNode;

        /// <summary>
        /// Only the first Data child and its first GUID child are read. A 38-character value loses
        /// its first and last characters, for example the braces around a braced GUID, leaving 36.
        /// A value that fails IsValidGUID becomes null.
        /// </summary>
        public SavedGunInformation(XmlNode _xmlNode) {
            xmlNode = _xmlNode;

            foreach (XmlNode node in xmlNode.ChildNodes) {
                if (XML.InvalidXmlNode(node, "Data")) {
                    continue;
                }

                foreach (XmlNode dataNode in node.ChildNodes) {
                    if (XML.InvalidXmlNode(dataNode, "GUID")) {
                        continue;
                    }

                    guid = dataNode.InnerText.Trim();
                    if (guid.Length == 38) {
                        guid = guid.Substring(1, guid.Length - 2);
                    }

                    if (!WebUtils.IsValidGUID(guid)) {
                        guid = null;
                    }

                    break;
                }

                break;
            }

            // A missing attribute or an empty name returns early with index still -1. int.TryParse
            // writes 0 on failure, so an unparsable index ends as 0. GetSavedGunsFromXml drops
            // entries in both cases, since it requires index > 0.
            if (xmlNode.Attributes["index"] == null || xmlNode.Attributes["name"] == null) {
                return;
            }

            name = xmlNode.Attributes["name"].Value;
            if (name.Length == 0) {
                return;
            }

            if (!int.TryParse(xmlNode.Attributes["index"].Value, out index) || index <= 0) {
                return;
            }
        }
    }
}
