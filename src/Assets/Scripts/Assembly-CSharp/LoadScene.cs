/*
 * Runs the load dialog. Load collects slot buttons named "Load_Slot<n>", the login message label
 * and the share-URL text field, then labels each slot from PlayerPrefs. Events load a saved gun by
 * the GUID stored for a slot or taken from pasted URL text, close the dialog, or pass on to the
 * base scene.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LoadScene : UIScene {

    /// <summary>
    /// Text shown on slots that have no stored name.
    /// </summary>
    private const string EMPTY_SAVE_SLOT = " - EMPTY - ";

    private UILabel loginLabel;
    private UITextField urlTextField;
    private Dictionary<int, UIButton> savedGunButtons = new Dictionary<int, UIButton>();

    public override void OnStart() {
        type = UISceneType.LoadScene;
    }

    public override void Load() {
        Debug.Log("[LoadScene] Loading scene: " + name);
        base.Load();

        foreach (SceneElementInformation element in elements) {
            UIElement info = element.element;
            switch (info.type) {
                case UIElementType.Button:
                    if (info.name.StartsWith("Load_Slot")) {
                        int pos = -1;
                        // "Load_Slot3" maps to slot 3, while a non-numeric or negative suffix is
                        // only logged. A repeated slot number makes Dictionary.Add throw.
                        if (int.TryParse(info.name.Substring("Load_Slot".Length), out pos) && pos >= 0) {
                            savedGunButtons.Add(pos, (UIButton)info);
                        } else {
                            Debug.LogWarning("[LoadScene] Failed to parse save slot id: " + info.name.Substring("Load_Slot".Length));
                        }
                    }
                    break;
                case UIElementType.Label:
                    if (info.name.Equals("Load_LoginMessage")) {
                        loginLabel = (UILabel)info;
                    }
                    break;
                case UIElementType.TextField:
                    if (info.name.Equals("Save_ShareURL")) {
                        urlTextField = (UITextField)info;
                    }
                    break;
            }
        }
        ShowAuthorizedElements_iOS();
    }

    public override void Unload() {
        Debug.Log("[LoadScene] Unlading scene: " + name);
        base.Unload();
        // Clearing here lets the next Load add the same slots again without duplicate keys.
        savedGunButtons.Clear();
        urlTextField = null;
    }

    public override bool ProcessEvent(string _event, string _value, string _value2) {
        Debug.Log("[LoadScene] Processing Event: " + _event + " Data: " + _value);
        switch (_event) {
            case "LoadSlot":
                // The key combines the gun type, "_Slot_" and the slot number. A missing key
                // returns an empty string, so nothing loads, but the event still counts as
                // handled.
                string guid = PlayerPrefs.GetString(SceneManager.GunType + "_Slot_" + _value);
                if (guid != string.Empty) {
                    Backpack.LoadSavedGunFromGUID(guid);
                }
                return true;
            case "CloseLoadDialog":
                Backpack.CloseLoadDialog();
                return true;
            case "TextFieldChanged":
                if (urlTextField != null) {
                    // Runs on every text change. A null result means no GUID was found, and no
                    // load happens.
                    string loadGUID = WebUtils.GetSavedGunGUID(urlTextField.text);
                    if (loadGUID != null) {
                        Backpack.LoadSavedGunFromGUID(loadGUID);
                    }
                }
                return true;
            default:
                return base.ProcessEvent(_event, _value, _value2);
        }
    }

    /// <summary>
    /// Needs the "Load_LoginMessage" label to have been found by Load. Every slot is shown, named
    /// from PlayerPrefs, whether or not the user is logged in.
    /// </summary>
    private void ShowAuthorizedElements_iOS() {
        loginLabel.hidden = true;
        foreach (int pos in savedGunButtons.Keys) {
            UIButton btn = savedGunButtons[pos];
            if (btn == null) {
                continue;
            }
            btn.hidden = false;
            string gunName = PlayerPrefs.GetString(SceneManager.GunType + "_SlotName_" + pos, string.Empty);
            if (!string.IsNullOrEmpty(gunName)) {
                btn.SetDynamicText(gunName);
            } else {
                btn.SetDynamicText(EMPTY_SAVE_SLOT);
            }
        }
    }

    /// <summary>
    /// Alternative that shows slots only when UserInformation.canSaveAndLoad is true and takes
    /// their names from the backpack. Otherwise it hides the slots and shows the login label.
    /// </summary>
    private void ShowAuthorizedElements() {
        bool authorized = UserInformation.canSaveAndLoad;
        loginLabel.hidden = authorized;
        
        foreach (int pos in savedGunButtons.Keys) {
            UIButton btn = savedGunButtons[pos];
            if (btn == null) {
                continue;
            }
            btn.hidden = !authorized;
            if (!authorized) {
                continue;
            }
            
            string gunName = UserInformation.backpack.GetSavedGunName(pos);
            if (gunName != null) {
                btn.SetDynamicText(gunName);
            } else {
                btn.SetDynamicText(EMPTY_SAVE_SLOT);
            }
        }
    }	
}
