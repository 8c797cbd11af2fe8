using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The save scene is used for sharing and saving gun configurations 
/// </summary>
[System.Serializable]
public class SaveScene : UIScene {

	/// <summary>
	/// Placeholder text shown in unnamed slots. Text fields are compared against it, in trimmed
	/// form where the input is trimmed, to tell an unused slot from a named one.
	/// </summary>
	private const string EMPTY_SAVE_SLOT					= " - EMPTY - ";
	public const string OVERWRITE_SAVE_EVENT				= "OverwriteSave";
	public const string overwriteSavePromptMessage			= "OVERWRITE SAVED GUN?";
	
	//
	//	The UI used for holding save slot information
	//
	private class SavedGunUIElements {
		
		public UITextField	textField;
		public UIButton		saveButton;
		public string		saveName = string.Empty;
	}
	
	//	SaveScene Members
  
	private const string unauthorizedMessage		= "YOU MUST BE LOGGED IN TO\nYOUR RIFLEFORUM.EXAMPLE ACCOUNT TO\nACCESS THE SAVE FEATURES";
	private const string upgradeSaveSlotMessage		= "YOU MUST UPGRADE TO\nINCREASE SAVE SLOTS AND\nACCESS ADDITIONAL FEATURES";
	
	private UITextField shareUrlTextField;
	private string saveName;
	/// <summary>
	/// Keyed by the slot number parsed from element names, so "Text_SlotN" and "Save_SlotN" share
	/// one entry.
	/// </summary>
	private Dictionary<int, SavedGunUIElements> savedGunUIElements = new Dictionary<int, SavedGunUIElements>();
	
	// Save slot currently beeing saved to
	private int saveSlot = -1;
	
	public override void OnStart() {
		type = UISceneType.SaveScene;
	}
	
	/// <summary>
	/// Groups the slot text fields and buttons by the number after their name prefix, and fills
	/// each field from the stored slot name.
	/// </summary>
	public override void Load() {
		Debug.Log("[SaveScene] Loading scene: " + name);
		
		// Load the scene
		base.Load();
		
		//
		//	Hook up the UI elements
		//
		foreach (SceneElementInformation info in elements) {
			UIElement element = info.element;
			
			string prefix = null;
			
			// Determine the element type
			switch (element.type) {
				case UIElementType.TextField:
				{
					// Handle the "Save_SaveCode" text field separatly
					if (element.name.Equals("Save_SaveCode")) {
						// The share field is left out of slot grouping, and it is cleared on every
						// load.
						shareUrlTextField = (UITextField)element;
						shareUrlTextField.SetDynamicText(string.Empty);
						continue;
					}
					
					prefix = "Text_Slot";
				}	break;
				
				case UIElementType.Button: {
					prefix = "Save_Slot";
				}	break;
				
				default: continue;
			}
			
			// Elements whose names don't follow the slot naming are ignored.
			if (!element.name.StartsWith(prefix))
				continue;
			
			int slotIndex = -1;
			// This break leaves the foreach, so no element after a malformed name is hooked up.
			if (!int.TryParse(element.name.Substring(prefix.Length), out slotIndex) || (slotIndex < 0)) {
				Debug.LogWarning("[SaveScene] Failed to parse save slot id: " + element.name.Substring(prefix.Length));
				break;
			}
			
			// Create a ui group for the saved gun slot
			SavedGunUIElements savedGunUI = null;
			
			// If we don't a have create a new entry
			if ( !savedGunUIElements.ContainsKey(slotIndex) ) {
				
				savedGunUI = new SavedGunUIElements();
				savedGunUIElements.Add(slotIndex, savedGunUI);
			}
			// Otherwise update the existing entry
			else {
				savedGunUI = savedGunUIElements[slotIndex]; 
			}
			
			if (savedGunUIElements == null)
				break;
			
			// Determine what type of UI element we have
			switch (element.type) {
				case UIElementType.TextField: {
					
					// Determine the name of the save slot if any.
					string savedGunName = PlayerPrefs.GetString(SceneManager.GunType + "_SlotName_" + slotIndex, string.Empty);
					if (string.IsNullOrEmpty(savedGunName))
					{
						savedGunName = EMPTY_SAVE_SLOT;
					}
					
					savedGunUI.saveName = savedGunName;
					
					// Initialize the UI element
					UITextField textField = (UITextField)element;
					
					// The name stays visible while the field is not focused, as well as in the
					// dynamic text.
					textField.nonFocusedText = savedGunName;
					textField.SetDynamicText(savedGunName);
					
					// Save the element 
					savedGunUI.textField = textField;
				}	break;
				
				case UIElementType.Button: {
					// Save the element
					savedGunUI.saveButton = (UIButton)element;
				}	break;
			}
		}
	}
	
	public override void Unload() {
		
		Debug.Log("[SaveScene] Unlading scene: " + name);
		
		base.Unload();
		
		savedGunUIElements.Clear();
	}
	
	public override bool ProcessEvent(string _event, string _value, string _value2)
	{
		Debug.Log("[SaveScene] Processing Event: " + _event + " Data: " + _value);
		
		switch (_event) {
			case "GenerateShareURL": {
				// Slot -1 and a null name share the gun without tying it to a slot.
				// ShareGunCallback only shows the URL.
				ModeManager.Coroutine(Backpack.ShareCurrentGun(ShareGunCallback, -1, null));
				return true;
			}
			
			case "TextFieldFocused": {
				
				foreach (int slotIndex in savedGunUIElements.Keys) {
					UITextField textField = savedGunUIElements[slotIndex].textField;
					if ( (textField != null) && textField.name.Equals(_value) ) {
						// Clears the placeholder on focus so the user types into an empty field.
						if (textField.text.Equals(EMPTY_SAVE_SLOT))
							textField.text = string.Empty;
						break;
					}
				}
				
			} return true;
			
			case "TextFieldEntered": {
				
				foreach (int slotIndex in savedGunUIElements.Keys) {
					SavedGunUIElements savedGunUI = savedGunUIElements[slotIndex];
					if ( (savedGunUI == null) || (savedGunUI.textField == null) || !savedGunUI.textField.name.Equals(_value) )
						continue;
					
					if (!UserInformation.canSaveAndLoad) {
						UIManager.DisplayMessageScene(unauthorizedMessage, "CloseMessageBox", string.Empty);
						return true;
					}
					
					// Trim the save name
					string savedSlotName = savedGunUI.textField.text.Trim();
					
					// Do not save an empty save gun name
					if (savedSlotName.Equals(EMPTY_SAVE_SLOT.Trim()) || ((savedSlotName.Length == 0)))
						break;
					
					SaveGun(slotIndex, savedSlotName);
					break;
				}
			} return true;
			
			case "SaveSlot": {
				
				int slotIndex = -1;
				// Only slots 1 to 10 are accepted here, whatever slot numbers Load found.
				if (!int.TryParse(_value, out slotIndex) || (slotIndex <= 0) || (slotIndex > 10))
					return true;
				
				if (savedGunUIElements.ContainsKey(slotIndex))
				{
					string saveName = savedGunUIElements[slotIndex].textField.text.Trim();
					// An unnamed slot falls back to "Slot N", for example "Slot 3".
					if (saveName.Equals(EMPTY_SAVE_SLOT.Trim()) || saveName.Length == 0)
						saveName = "Slot " + slotIndex;
					
					SaveGun(slotIndex, saveName);
				}
				
			} return true;
			
			// This is the answer to the prompt raised by SaveGun, which set saveSlot and saveName.
			// Any answer but "Yes" shows the scene again.
			case OVERWRITE_SAVE_EVENT: {
					if (_value.Equals("Yes"))
					{ 
						// If we defined the save name
						if (saveName.Length > 0) 
						{
						 
							//share the guid and save it locally with the specified save name
							PlayerPrefs.SetString(SceneManager.GunType + "_SlotName_" + saveSlot, saveName);
							ModeManager.Coroutine(Backpack.ShareCurrentGun_iOS(SaveGunCallback_iOS, saveSlot, saveName));
						}
					} 
					else 
					{
						hidden = false;
					}
			} return true;
			
			default: {
				return base.ProcessEvent (_event, _value, _value2);
			}
		}
	}
	
	public void SaveGun(int _index, string _saveName) {
		
		// The indexer throws if the slot is not registered, so callers pass only known slots.
		SavedGunUIElements savedGunUI = savedGunUIElements[_index];
		if (savedGunUI == null)
			return;
		
		// Stored before any prompt so the overwrite answer can finish the same save.
		saveSlot = _index;
		saveName = _saveName;
		
		savedGunUI.textField.DropFocus();
		
		if (saveName.Length == 0)
			return;
		
		// If we haven't saved to the given slot just save the gun
		if ((savedGunUI.saveName.Length == 0) || savedGunUI.saveName.Equals(EMPTY_SAVE_SLOT)) {
			
			//share the guid and save it locally with the specified save name
			PlayerPrefs.SetString(SceneManager.GunType + "_SlotName_" + saveSlot, saveName);
			ModeManager.Coroutine(Backpack.ShareCurrentGun(SaveGunCallback_iOS, saveSlot, saveName));
			
		} 
		// Otherwise we need to show a confirmation dialog
		else {
			UIManager.DisplayConfirmationScene(overwriteSavePromptMessage, null);
			// The scene stays hidden while the prompt is up. A callback or a "No" answer shows it
			// again.
			hidden = true;
		}
	}
	
	/// <summary>
	/// A null guid means the share failed. Returning false stops the save callbacks before they
	/// touch slot state.
	/// </summary>
	public bool ShareGunCallback(string _guid) {
		// Handle failure
		if (_guid == null) {
			
			Debug.LogWarning("[SaveScene] Failed to save gun: " + _guid);
			UIManager.DisplayMessageScene("SAVE FAILED", "CloseMessageBox", string.Empty);
			
			return false;
		}
		
		// Display the url
		if (shareUrlTextField != null) {
			shareUrlTextField.SetDynamicText(WebUtils.ShareURL(_guid));
		}
		
		// Display success message
		UIManager.DisplayMessageScene("SAVE SUCCESSFUL", "CloseMessageBox", string.Empty);
		hidden = false;
		
		return true;
	}
	
	public bool SaveGunCallback(string _guid) {
		
		if (!ShareGunCallback(_guid))
			return false;
		
		if ((saveSlot < 0) || (saveName == null ) || !savedGunUIElements.ContainsKey(saveSlot))
			return false;
		
		// Update the UI
		SavedGunUIElements savedGunUI = savedGunUIElements[saveSlot];
		savedGunUI.saveName = saveName;
		
		UITextField textField = savedGunUI.textField;
		if (textField != null) {
			textField.nonFocusedText = saveName;
			textField.SetDynamicText(saveName);
		}
		
		hidden = false;
		
		return true;
	}
	
	/// <summary>
	/// After a successful share, shows the new name in the slot and stores the guid for it.
	/// </summary>
	public bool SaveGunCallback_iOS(string _guid) {
		
		if (!ShareGunCallback(_guid))
			return false;
		
		// Update the UI
		SavedGunUIElements savedGunUI;
		// TryGetValue allows for the slot no longer being registered, for example after Unload
		// cleared the map.
		if (savedGunUIElements.TryGetValue(saveSlot, out savedGunUI) && (savedGunUI != null)) {
			savedGunUI.saveName = saveName;
			
			UITextField textField = savedGunUI.textField;
			if (textField != null) {
				textField.nonFocusedText = saveName;
				textField.SetDynamicText(saveName);
			}
		}
		
		PlayerPrefs.SetString(SceneManager.GunType + "_Slot_" + saveSlot, _guid);
		// Writes the preferences to disk now rather than only when the application quits.
		PlayerPrefs.Save();
		
		hidden = false;
		
		return true;
	}
}
