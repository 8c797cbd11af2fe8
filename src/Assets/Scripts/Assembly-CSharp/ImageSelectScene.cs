/*
 * Builds and runs a horizontally scrolling strip of image buttons for choosing full guns, new
 * parts, vendors, colour and camo swatches, bundles or parts. Each public Add method turns its
 * source list into ImageSelectionData records and passes them to AddSelectionData. That method
 * discards the previous strip, places a label and a button for each record at a fixed horizontal
 * step, optionally with previous and next page buttons, and records every entry in
 * selectionMapping. Initialize must run first, because it finds the template elements that
 * AddSelectionData copies. Update turns the pointer position into view coordinates to fire the
 * events of a released button, and on touch devices it fills the name, manufacturer, logo and
 * reticle boxes that Display draws above the scrolled group.
 */
using UnityEngine;
using System.Collections.Generic;

public class ImageSelectScene : UIScrollViewScene {
    public const string NEXT_EVENT = "NextEvent";
    public const string PREV_EVENT = "PrevEvent";
	
    /// <summary>
    /// One entry in the strip. value is both its key in selectionMapping and the payload of its
    /// button's press event, and offset is the slot position that AddSelectionData assigns and
    /// later icons reuse. Entries made for the prev and next buttons only have button set.
    /// </summary>
    private class ImageSelectionData {
        public Texture2D image;
        public string value;
        public string name;
        public int sortOrder;
        public Manufacturer manufacturer;
        public bool featured;
        public bool featuredPlus;
        public bool conflicts;
        public bool owned;
        public Dictionary<CustomIcons, UILabel> informationalIcons;
        public Vector2 offset = Vector2.zero;
        public UIButton button;
        public Texture2D reticleImage;
    }
	
    /// <summary>
    /// Keys for the three icon templates found by Initialize and for the icon copies placed on each
    /// entry.
    /// </summary>
    private enum CustomIcons {
        Conflicts,
        Owned,
        Featured
    }
	
    /// <summary>
    /// Horizontal padding that centres a strip narrower than the display. CalculateViewBoundingBox
    /// sets it and Display combines it with the scroll bar value.
    /// </summary>
    private float scrollOffset;
    private UIScrollBar scrollBar;
    private UILabel nameBox;
    private UILabel mfrBox;
    private UITexture mfrLogo;
    private UITexture selectionReticle;
    private UILabel selectionImage;
    private UIButton selectionButton;
    private UIButton nextButton;
    private UIButton prevButton;
    private UILabel nextLabel;
    private UILabel prevLabel;
    /// <summary>
    /// When true, Display draws the name, manufacturer, logo and reticle boxes for
    /// displayNameButton. Only the touch path in Update sets it; Load and Unload clear it.
    /// </summary>
    private bool displayNameBox;
    private UIButton displayNameButton;
    /// <summary>
    /// Template labels for each icon kind. AddInformationalIcon copies them and never draws them
    /// directly.
    /// </summary>
    private Dictionary<CustomIcons, UILabel> informationalIcons = new Dictionary<CustomIcons, UILabel>();
    /// <summary>
    /// Keyed by ImageSelectionData.value, with extra "NEXT_n" and "PREV_n" keys so Update can also
    /// hit-test the page buttons. A later entry with the same value replaces the earlier one in
    /// this map.
    /// </summary>
    private Dictionary<string, ImageSelectionData> selectionMapping = new Dictionary<string, ImageSelectionData>();
    /// <summary>
    /// Buttons are kept apart from temporaryElements, so CalculateViewBoundingBox measures only
    /// labels and Display draws buttons after them.
    /// </summary>
    private List<UIElement> buttonElements = new List<UIElement>();
    /// <summary>
    /// Set each frame in Update when the pointer is over the part-select overlay button. Display
    /// then withholds input from the strip and Update hides the hover boxes.
    /// </summary>
    private bool partSceneOverlayActive;
    private Rect partSceneOverLayBounds = new Rect();
    /// <summary>
    /// When true, Unload destroys every image texture recorded in selectionMapping.
    /// </summary>
    public bool deleteImagesOnExit = true;

    public override void OnStart() {
        type = UISceneType.ImageSelect;
    }

    /// <summary>
    /// The role of each element comes from the text after its first underscore; for example
    /// "ImageSelect_ScrollBar" gives "ScrollBar". A name with no underscore, or one starting with
    /// it, is skipped with a warning. A cast fails if an element's type does not match its role,
    /// and a second element with the same icon suffix makes Dictionary.Add throw.
    /// </summary>
    public override void Initialize() {
        Debug.Log("[ImageSelectScene] Initialize image select scene");
        base.Initialize();
        foreach (SceneElementInformation info in elements) {
            string s = info.element.name;
            int sep = s.IndexOf("_");
            if (sep <= 0) {
                Debug.LogWarning("[ImageSelectScene] Element (" + s + ") does not follow naming convention");
                continue;
            }
            switch (s.Substring(sep + 1)) {
                case "ScrollBar":
                    scrollBar = (UIScrollBar)info.element;
                    break;
                case "NameBox":
                    nameBox = (UILabel)info.element;
                    break;
                case "ManufacturerBox":
                    mfrBox = (UILabel)info.element;
                    break;
                case "ManufacturerLogo":
                    mfrLogo = (UITexture)info.element;
                    break;
                case "SelectButton":
                    selectionButton = (UIButton)info.element;
                    break;
                case "Texture":
                    selectionImage = (UILabel)info.element;
                    break;
                case "Conflicts":
                    informationalIcons.Add(CustomIcons.Conflicts, (UILabel)info.element);
                    break;
                case "Owned":
                    informationalIcons.Add(CustomIcons.Owned, (UILabel)info.element);
                    break;
                case "Featured":
                    informationalIcons.Add(CustomIcons.Featured, (UILabel)info.element);
                    break;
                case "Reticle":
                    selectionReticle = (UITexture)info.element;
                    break;
                case "Prev":
                    prevButton = (UIButton)info.element;
                    break;
                case "PrevLabel":
                    prevLabel = (UILabel)info.element;
                    break;
                case "Next":
                    nextButton = (UIButton)info.element;
                    break;
                case "NextLabel":
                    nextLabel = (UILabel)info.element;
                    break;
                default:
                    Debug.LogWarning("[ImageSelectScene] Unsupported element (" + s + ")");
                    break;
            }
        }

        ClearTemporaryElements();
    }
	
    /// <summary>
    /// Scales the authored box into screen space with its origin offset by half the screen. For
    /// example, boundingBox.x = -400, scaleX = 1 and halfScreenWidth = 512 give loc.x = 112. The
    /// view box is measured while displayBoundingBox still has its scaled width, and only after
    /// that is the width widened to the full screen.
    /// </summary>
    public override void CalculateBoundingBox() {
        Vector3 loc = Vector3.zero;
        loc.x = boundingBox.x * UIManager.scaleX + UIManager.halfScreenWidth;
        loc.y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
        float w = boundingBox.width * UIManager.scaleX;
        float h = boundingBox.height * UIManager.scaleY;
        displayBoundingBox = new Rect(0, 0, w, h);
        CalculateViewBoundingBox();
        matrix = Matrix4x4.TRS(loc, Quaternion.identity, Vector3.one);
        // Scrollbars only possible on the right/bottom
        displayBoundingBox.width = Screen.width;

        // The scroll bar gets both rectangles so its range can cover the part of the view that
        // extends past the display.
        if (scrollBar) {
            scrollBar.SetScrollBarInformation(displayBoundingBox, viewBoundingBox);
        }
    }
	
    /// <summary>
    /// Finds the right and bottom edges of the generated labels, skipping null slots. With a
    /// display width of 1000 and a strip ending at 600, scrollOffset is 200, which centres the
    /// strip. A strip ending at 1400 gets offset 0 and scrolls. The view is never smaller than the
    /// display.
    /// </summary>
    public override void CalculateViewBoundingBox() {
        float right = 0f;
        float bottom = 0f;
        foreach (UIElement e in temporaryElements) {
            if (e == null) {
                continue;
            }
            Rect displayBounds = e.displayBoundingBox;
            float elementRight = displayBounds.x + displayBounds.width;
            if (elementRight > right) {
                right = elementRight;
            }
            float elementBottom = displayBounds.y + displayBounds.height;
            if (elementBottom > bottom) {
                bottom = elementBottom;
            }
        }
        if (right <= displayBoundingBox.width) {
            scrollOffset = (displayBoundingBox.width - right) * 0.5f;
        } else {
            scrollOffset = 0.0f;
        }
        if (right < displayBoundingBox.width) {
            right = displayBoundingBox.width;
        }
        if (bottom < displayBoundingBox.height) {
            bottom = displayBoundingBox.height;
        }
        viewBoundingBox = new Rect(0f, 0f, right, bottom);
    }
	
    /// <summary>
    /// Each load starts with no hover box shown and with the scroll position reset through
    /// InputManager.
    /// </summary>
    public override void Load() {
        base.Load();
        displayNameButton = null;
        displayNameBox = false;
        InputManager.SetupTouch(0, 1);
        scrollPosition = InputManager.ResetScrollPosition(scrollPosition);
    }
	
    /// <summary>
    /// Images are destroyed before Clear drops the elements. selectionMapping keeps its entries
    /// until the next AddSelectionData empties it.
    /// </summary>
    public override void Unload() {
        base.Unload();
        if (deleteImagesOnExit)
        {
            RemoveDownloadedImages();
        }
        displayNameButton = null;
        displayNameBox = false;
        Clear();
    }
	
    /// <summary>
    /// Once a scroll bar exists, it alone gets input, because _allowInput is cleared after it is
    /// drawn. Strip buttons are then triggered by the manual hit test in Update, not by their own
    /// Display.
    /// </summary>
    public override void Display(bool _allowInput) {
        if (hidden) {
            return;
        }
        GUI.matrix = matrix;

        if (scrollBar != null) {
            scrollBar.Display(false, _allowInput);
            _allowInput = false;
            // With scrollOffset 200 and scroll value 0, the strip sits at 200, centred. With
            // offset 0 and value 300, it sits at -300, shifted left.
            float v = scrollOffset - scrollBar.GetScrollValue();
            if (v != scrollPosition.x) {
                scrollPosition.x = v;
            }
        }
        if (nameBox != null && displayNameBox) {
            nameBox.Display(false, _allowInput);
        }
        if (mfrBox != null && displayNameBox) {
            mfrBox.Display(false, _allowInput);
        }
        if (mfrLogo != null && displayNameBox) {
            mfrLogo.Display(false, _allowInput);
        }
        if (selectionReticle != null && displayNameBox) {
            selectionReticle.Display(false, _allowInput);
        }
		
        // The scroll translation is applied on top of the scene matrix and undone by restoring
        // oMat at the end.
        Matrix4x4 oMat = GUI.matrix;
        GUI.matrix = GUI.matrix * Matrix4x4.TRS(scrollPosition, Quaternion.identity, Vector3.one);

        // Moves the group left by half the screen to cancel the half-screen origin that the matrix
        // includes. The shift is reversed after EndGroup so the stored rectangle stays the same
        // for the next frame and for the scroll bar.
        viewBoundingBox.x -= UIManager.halfScreenWidth;

        GUI.BeginGroup(viewBoundingBox);

        if (partSceneOverlayActive) {
            _allowInput = false;
        }

        foreach (UIElement element in temporaryElements) {
            if (element.hidden) {
                continue;
            }
            element.Display(false, _allowInput);
        }

        foreach (UIElement element in buttonElements) {
            // The scroll bar is skipped here because it was already drawn outside the scrolled
            // group.
            if (element.hidden || (scrollBar == element)) {
                continue;
            }
            element.Display(false, _allowInput);
        }
		
        GUI.EndGroup();

        viewBoundingBox.x += UIManager.halfScreenWidth;

        GUI.matrix = oMat;
    }
	
    /// <summary>
    /// These are the same Texture2D objects taken from the source bundles, parts, swatches or
    /// manufacturers, so destroying them affects those holders too. Setting image to null makes a
    /// repeat call skip the entry.
    /// </summary>
    public void RemoveDownloadedImages() {
        foreach (ImageSelectionData data in selectionMapping.Values) {
            if (data.image != null) {
                UnityEngine.Object.DestroyImmediate(data.image, true);
                data.image = null;
            }
        }
    }
	
    /// <summary>
    /// Removes only the generated elements and the view rectangle. selectionMapping is emptied
    /// separately by AddSelectionData.
    /// </summary>
    public void Clear() {
        temporaryElements.Clear();
        buttonElements.Clear();
        viewBoundingBox = new Rect();
    }
	
    public bool SetSelectedButton(int _value) {
        return SetSelectedButton(_value.ToString());
    }

    /// <summary>
    /// A null value clears the highlight on every button and returns false. An unknown value
    /// returns false and leaves the highlights unchanged. Otherwise, the mapped button takes the
    /// select-button template's normal background, and every other button, including prev and next,
    /// loses its background. The result is true only if that button is still in buttonElements.
    /// </summary>
    public bool SetSelectedButton(string _value) {
        if (_value == null) {
            foreach (UIElement element in buttonElements) {
                if (element.type != UIElementType.Button) {
                    continue;
                }
                element.style.normal.background = null;
            }
            return false;
        }
        if (!selectionMapping.ContainsKey(_value)) {
            return false;
        }
        ImageSelectionData data = selectionMapping[_value];
        bool didSelect = false;
        foreach (UIElement element in buttonElements) {
            if (element.type != UIElementType.Button) {
                continue;
            }
            if ((UIButton)element == data.button) {
                element.style.normal.background = selectionButton.style.normal.background;
                didSelect = true;
            }
            else {
                element.style.normal.background = null;
            }
        }
        return didSelect;
    }

    /// <summary>
    /// Does nothing for an unknown value or an unchanged flag. Adding goes through
    /// AddInformationalIcon, so it needs an Owned template.
    /// </summary>
    public void SetSelectedButtonOwnedIcon(string _value, bool _owned) {		
        if (!selectionMapping.ContainsKey(_value)) {
            return;
        }
        ImageSelectionData data = selectionMapping[_value];
        if (data.owned == _owned) {
            return;
        }

        data.owned = _owned;

        if (_owned) {
            // Add the icon
            AddInformationalIcon(data, CustomIcons.Owned);
        } else {
            // Remove the icon if it exists
            if (data.informationalIcons != null && data.informationalIcons.ContainsKey(CustomIcons.Owned)) {
                // The icon is removed from both the entry's own map and the drawn elements, so a
                // later add creates a fresh copy.
                UILabel ownedIcon = data.informationalIcons[CustomIcons.Owned];
                data.informationalIcons.Remove(CustomIcons.Owned);
                if (temporaryElements.Contains(ownedIcon)) {
                    temporaryElements.Remove(ownedIcon);
                }
            }
        }		
    }
	
    /// <summary>
    /// Needs the select-button and texture templates from Initialize. The previous strip and
    /// mapping are discarded, but their images are not destroyed here.
    /// </summary>
    private void AddSelectionData(string _selectedEvent, List<ImageSelectionData> selectionDatum, bool _nextButton, bool _prevButton) {
        if (selectionButton == null || selectionImage == null) {
            Debug.LogWarning("[ImageSelectScene] Unable to add to scene due to missing ui elements");
            return;
        }
        Clear();
        selectionMapping.Clear();
        // An empty list leaves the strip empty and skips CalculateBoundingBox, so only the view
        // rectangle reset by Clear remains.
        if (selectionDatum.Count <= 0) {
            return;
        }
        // Each slot is as wide as the select-button template, and slot n starts at n times that
        // width.
        float xOffset = selectionButton.boundingBox.width;
        int count = 0;
        // A leading featured-plus entry without a conflict stays in slot 0, and the prev button
        // goes into slot 1. With a width of 120, the layout is item 0 at 0, prev at 120 and item 1
        // at 240. If such an entry is the only one, the loop ends before count reaches 1, so no
        // prev button is made.
        int firstIndex = (selectionDatum[0].featuredPlus && !selectionDatum[0].conflicts) ? 1 : 0;
        UIButton firstButton = null;
        foreach (ImageSelectionData data in selectionDatum) {
            if (_prevButton && (count == firstIndex)) {
                UILabel prevLab = (UILabel)UIElement.Create(UIElementType.Label);
                prevLab.CopyInformation(prevLabel);
                prevLab.boundingBox.x += count * xOffset;
                prevLab.boundingBox.y += 0;
                AddTemporaryElement(prevLab);
                firstButton = (UIButton)UIElement.Create(UIElementType.Button);
                firstButton.CopyInformation(prevButton);
                firstButton.boundingBox.x += count * xOffset;
                firstButton.boundingBox.y += 0;
                firstButton.style.normal.background = null;
                firstButton.scene = this;
                firstButton.CalculateBoundingBox();
                buttonElements.Add(firstButton);
                firstButton.pressEvents.Add(new UIEvent(PREV_EVENT, ""));
                ++count;
            }
            // The offset is stored so icons added later, for example by
            // SetSelectedButtonOwnedIcon, land on the same slot.
            data.offset.x = count * xOffset;
            data.offset.y = 0;
            UILabel imageLabel = (UILabel)UIElement.Create(UIElementType.Label);
            imageLabel.CopyInformation(selectionImage);
            imageLabel.boundingBox.x += data.offset.x;
            imageLabel.boundingBox.y += data.offset.y;
            // Labels go into temporaryElements, so they set the view width measured by
            // CalculateViewBoundingBox.
            imageLabel.SetDynamicLabel(data.image);
            AddTemporaryElement(imageLabel);
            if (data.conflicts) {
                AddInformationalIcon(data, CustomIcons.Conflicts);
            }
            if (data.featured) {
                AddInformationalIcon(data, CustomIcons.Featured);
            }
            if (data.owned) {
                AddInformationalIcon(data, CustomIcons.Owned);
            }
            UIButton button = (UIButton)UIElement.Create(UIElementType.Button);
            button.CopyInformation(selectionButton);
            button.boundingBox.x += data.offset.x;
            button.boundingBox.y += data.offset.y;
            button.style.normal.background = null;
            button.scene = this;
            button.CalculateBoundingBox();
            buttonElements.Add(button);
            // The event carries data.value, the same key that SetSelectedButton expects.
            button.pressEvents.Add(new UIEvent(_selectedEvent, data.value));
            data.button = button;
            selectionMapping[data.value] = data;
            ++count;
        }
        if (_nextButton) {
            UILabel nextLab = (UILabel)UIElement.Create(UIElementType.Label);
            nextLab.CopyInformation(nextLabel);
            nextLab.boundingBox.x += count * xOffset;
            nextLab.boundingBox.y += 0;
            AddTemporaryElement(nextLab);
			
            UIButton button = (UIButton)UIElement.Create(UIElementType.Button);
            button.CopyInformation(nextButton);
            button.boundingBox.x += count * xOffset;
            button.boundingBox.y += 0;
            button.style.normal.background = null;
            button.scene = this;
            button.CalculateBoundingBox();
            buttonElements.Add(button);
            button.pressEvents.Add(new UIEvent(NEXT_EVENT, ""));
            // A pseudo-entry lets Update hit-test the next button. It is added to the caller's
            // list, which each public Add method builds locally.
            ImageSelectionData data = new ImageSelectionData();
            data.button = button;
            selectionMapping["NEXT_" + count] = data;
            selectionDatum.Add(data);
            ++count;
        }
        // The key uses count after the next slot is added. With prev first, five items and next,
        // the keys are NEXT_6 and PREV_7.
        if (firstButton != null) {
            ImageSelectionData firstLink = new ImageSelectionData();
            firstLink.button = firstButton;
            selectionMapping["PREV_" + count] = firstLink;
            selectionDatum.Add(firstLink);
        }
        // Bounds are recomputed now that the new labels exist, which also updates the scroll bar
        // range.
        CalculateBoundingBox();
    }
	
    /// <summary>
    /// Does nothing when there is no template for the icon kind or the entry already has that icon,
    /// so repeated calls never stack copies. The copy sits at the template position shifted by the
    /// entry's slot offset.
    /// </summary>
    private void AddInformationalIcon(ImageSelectionData _selectionData, CustomIcons _icon) {
        if (_selectionData == null) {
            return;
        }
        if (!informationalIcons.ContainsKey(_icon) || informationalIcons[_icon] == null) {
            return;
        }
        if (_selectionData.informationalIcons != null && _selectionData.informationalIcons.ContainsKey(_icon)) {
            return;
        }

        UILabel icon = (UILabel)UIElement.Create(UIElementType.Label);
        icon.CopyInformation(informationalIcons[_icon]);
        icon.boundingBox.x += _selectionData.offset.x;
        icon.boundingBox.y += _selectionData.offset.y;
        AddTemporaryElement(icon);
        if (_selectionData.informationalIcons == null) {
            _selectionData.informationalIcons = new Dictionary<CustomIcons, UILabel>();
        }
        _selectionData.informationalIcons.Add(_icon, icon);
    }
	
    public override void Update() {
        if (hidden) {
            return;
        }
        base.Update();
        Vector2 mousePos = InputManager.mousePosition;

        // The overlay state is worked out again each frame from the button named
        // "PartSelect_Overlay_Button".
        partSceneOverlayActive = false;

        // Handle the part select overlay
        if (UIManager.partSelectOverlayScene != null) {
            foreach (SceneElementInformation info in UIManager.partSelectOverlayScene.elements) {
                UIElement element = info.element;
                if (element.name.Equals("PartSelect_Overlay_Button")) {
                    UIButton itemCountButton = ((UIButton)element);
                    partSceneOverLayBounds = itemCountButton.displayBoundingBox;
                    if (itemCountButton.displayBoundingBox.Contains(mousePos)) {
                        partSceneOverlayActive = true;
                    }
                }
            }
        }

        // Invert the y of the mouse position
        mousePos.y = UIManager.screenHeight - mousePos.y;
        // Screen-space area of the strip. The touch hover path checks the y-flipped pointer
        // against it.
        float x = boundingBox.x * UIManager.scaleX;
        float y = boundingBox.y * UIManager.scaleY + UIManager.halfScreenHeight;
        float w = boundingBox.width * UIManager.scaleX;
        float h = boundingBox.height * UIManager.scaleY;
        Rect worldRect = new Rect(x, y, w, h);
        
        // If the user lets go and there is no notion of momentum remaining 
        if (InputManager.leftMouseButton.justUp && InputManager.scrollMomentum.magnitude == 0 && !InputManager.MovedThisFrame) {
            // Assume button press
            Vector2 viewLoc = mousePos;
            // Removes the strip origin and the current scroll so the point is in the same space as
            // the buttons' display rectangles. For example, pointer x 500, x 100 and scroll -300
            // give 700.
            viewLoc.x -= (x + scrollPosition.x);
            viewLoc.y -= y;

            // Every entry is tested, including the prev and next pseudo-entries, and every button
            // containing the point fires.
            foreach (ImageSelectionData data in selectionMapping.Values) {
                if (data.button == null) {
                    continue;
                }
                if (data.button.displayBoundingBox.Contains(viewLoc)) {
                    if (data.button._ButtonClick != null) {
                        // The click sound plays through the AudioSource on the main camera.
                        Camera.main.GetComponent<AudioSource>().PlayOneShot(data.button._ButtonClick);
                    }
                    if (data.button.pressEvents.Count > 0) {
                        ModeManager.Coroutine(data.button.SendEvents());
                    }
                }
            }
        }
        if (Input.touchCount == 0) {
            // Assume on desktop
            return;
        }
        // Leaving the strip or hovering over the overlay hides the boxes and forgets the shown
        // button.
        if (partSceneOverlayActive || !worldRect.Contains(mousePos)) {
            displayNameBox = false;
            displayNameButton = null;
            return;
        }
        mousePos.x -= (x + scrollPosition.x);
        mousePos.y -= y;
        if ((displayNameButton != null) && displayNameBox && displayNameButton.displayBoundingBox.Contains(mousePos)) {
            // Don't want to switch between two - only one at a time
            return;
        }
        // The flag is cleared before the rescan, and the last entry whose button contains the
        // point decides what is shown.
        displayNameBox = false;
        foreach (ImageSelectionData data in selectionMapping.Values) {
            if (data.button == null) {
                continue;
            }

            if (data.button.displayBoundingBox.Contains(mousePos)) {
                displayNameBox = true;
                displayNameButton = data.button;
                if (nameBox != null) {
                    nameBox.SetDynamicText(data.name);
                }
                if (mfrBox != null) {
                    // Vendor entries have no manufacturer, so for them the manufacturer text
                    // becomes empty and the logo is cleared.
                    if (data.manufacturer != null) {
                        mfrBox.SetDynamicText(data.manufacturer.name);
                    } else {
                        mfrBox.SetDynamicText("");
                    }
                }
                if (mfrLogo != null) {
                    if (data.manufacturer != null && data.manufacturer.valid) {
                        mfrLogo.texture = data.manufacturer.GetThumbnail();
                    } else {
                        mfrLogo.texture = null;
                    }
                }
                if (selectionReticle != null) {
                    if (data.reticleImage != null) {
                        selectionReticle.texture = data.reticleImage;
                    } else {
                        selectionReticle.texture = null;
                    }
                }
            }
        }
    }

	
    /// <summary>
    /// Skips null bundles, bundles without an image, and guns whose caliber size differs from the
    /// active gun caliber. Each entry's value is the full-gun id.
    /// </summary>
    public void AddFullGuns(string _selectedEvent, List<FullGunBundle> _fullGuns, bool _nextButton = false, bool _prevButton = false) {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (FullGunBundle fullGunBundle in _fullGuns) {
            if (fullGunBundle == null || fullGunBundle.bundle == null || fullGunBundle.bundle.image == null) {
                continue;
            }
            if (fullGunBundle.bundle == null){
                Debug.LogError("[ImageSelectScene] AddFullGuns - found bad bundle id - which probably means the template no longer contains the specified bundle");
                continue;
            }
            if (fullGunBundle.gunCaliber.calSize != GunModel.activeCaliber.calSize) {
                continue;
            }
            ImageSelectionData data = new ImageSelectionData();
            data.image = fullGunBundle.bundle.image;
            data.value = fullGunBundle.id.ToString();
            data.name = fullGunBundle.name;
            data.manufacturer = fullGunBundle.bundle.manufacturer;
            selectionDatum.Add(data);
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }
    /// <summary>
    /// Every entry is used without filtering. The list is passed by reference, but it is only read.
    /// </summary>
    public void AddNewParts(string _selectedEvent, ref List<NewPartListInfo> NewPartList, bool _nextButton = false, bool _prevButton = false)
    {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (NewPartListInfo partInformation in NewPartList)
        {
            ImageSelectionData data = new ImageSelectionData();
            data.image = partInformation.image;
            data.value = partInformation.id.ToString();
            data.name = partInformation.name;
            data.manufacturer = partInformation.manufacturer;
            selectionDatum.Add(data);
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    /// <summary>
    /// Order follows Manufacturer.manufacturers, not the id set. A manufacturer without a thumbnail
    /// is still added, with a null image, after the warning.
    /// </summary>
    public void AddVendors(string _selectedEvent, ref HashSet<int> ManufacturerIDs, Caliber.Diameter caliber, bool _nextButton = false, bool _prevButton = false) {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (Manufacturer manufacturer in Manufacturer.manufacturers) {
            if (manufacturer == null || !manufacturer.valid) {
                continue;
            }
            if (!manufacturer.HasFullGunOfCaliber(caliber)) {
                continue;
            }
            if (manufacturer.GetThumbnail() == null) { Debug.LogWarning("No thumbnail for manufacturer! Create One!! vendor.name=" + manufacturer.name + " vendor.thumbnailFilename=" + manufacturer.thumbnailFilename); }
            if (ManufacturerIDs.Contains(manufacturer.id)) {
                ImageSelectionData data = new ImageSelectionData();
                data.image = manufacturer.GetThumbnail();
                data.value = manufacturer.id.ToString();
                data.name = manufacturer.name;
                data.manufacturer = null;
                selectionDatum.Add(data);
            }
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }
	
    /// <summary>
    /// Only swatches whose first paint swatch is selectable are kept. sortOrder is recorded, but
    /// the list keeps its given order here.
    /// </summary>
    public void AddColorSwatches(string _selectedEvent, List<ColorSwatch> _colors, bool _nextButton = false, bool _prevButton = false) {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (ColorSwatch swatch in _colors) {
            if (swatch == null) {
                continue;
            }
            if (!swatch.paintSwatches[0].selectable) {
                continue;
            }
            ImageSelectionData data = new ImageSelectionData();
            data.image = swatch.texture;
            data.value = swatch.id.ToString();
            data.name = swatch.name;
            data.manufacturer = null;
            data.sortOrder = swatch.sortOrder;
            selectionDatum.Add(data);
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    /// <summary>
    /// Reads the global camo swatch list, keeps the selectable ones and sorts them by ascending
    /// sortOrder. List.Sort is not stable, so swatches with equal sortOrder may swap places.
    /// </summary>
    public void AddCamoSwatches(string _selectedEvent, bool _nextButton = false, bool _prevButton = false) {
        ImageSelectionComparer comparer = new ImageSelectionComparer();

        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (CamoSwatch swatch in Swatches.camoSwatches) {
            if (swatch == null) {
                continue;
            }
            if (!swatch.paintSwatches[0].selectable) {
                continue;
            }
            ImageSelectionData data = new ImageSelectionData();
            data.image = swatch.texture;
            data.value = swatch.id.ToString();
            data.name = swatch.name;
            data.manufacturer = null;
            data.sortOrder = swatch.sortOrder;
            selectionDatum.Add(data);
        }
        selectionDatum.Sort(comparer);
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }

    /// <summary>
    /// An isHeroBundle value above zero marks the bundle as featured, which adds the Featured icon.
    /// </summary>
    public void AddBundles(string _selectedEvent, List<BundleInformation> _bundles, bool _nextButton = false, bool _prevButton = false) {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (BundleInformation bundle in _bundles) {
            if (bundle == null || bundle.image == null) {
                continue;
            }
            ImageSelectionData data = new ImageSelectionData();
            data.image = bundle.image;
            data.value = bundle.id.ToString();
            data.name = bundle.displayName;
            data.manufacturer = bundle.manufacturer;
            data.featured = bundle.isHeroBundle > 0;
            selectionDatum.Add(data);
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }
	
    /// <summary>
    /// Conflicts are checked against the current gun and ownership against the user's backpack.
    /// featuredPlus only matters for the first entry, where it moves the prev button to slot 1.
    /// </summary>
    public void AddParts(string _selectedEvent, List<PartInformation> _parts, bool _nextButton = false, bool _prevButton = false) {
        List<ImageSelectionData> selectionDatum = new List<ImageSelectionData>();
        foreach (PartInformation part in _parts) {
            if (part == null || part.image == null)
            {
                Debug.LogWarning("Failed to add a part to image select, no image or no info");
                continue;
            }
            ImageSelectionData data = new ImageSelectionData();
            data.image = part.image;
            data.value = part.id.ToString();
            data.name = part.displayName;
            data.manufacturer = part.manufacturer;
            data.conflicts = GunModel.currentGun.PartCausesConflict(part);
            data.featured = part.isHeroPart > 0;
            data.featuredPlus = part.isFeaturedPlus;
            data.owned = UserInformation.backpack.OwnsPart(part);

            if (part.reticleImage != null) {
                data.reticleImage = part.reticleImage;
            }
            selectionDatum.Add(data);
        }
        AddSelectionData(_selectedEvent, selectionDatum, _nextButton, _prevButton);
    }
	
    /// <summary>
    /// Nulls sort first, then entries by ascending sortOrder, and equal orders compare as 0.
    /// </summary>
    private class ImageSelectionComparer : IComparer<ImageSelectionData> {
        public int Compare(ImageSelectionData _iSel1, ImageSelectionData _iSel2) {
            if ((_iSel1 == null) && (_iSel2 == null)) {
                return 0;
            }
            if (_iSel1 == null) {
                return -1;
            }
            if (_iSel2 == null) {
                return 1;
            }
            if (_iSel1.sortOrder != _iSel2.sortOrder) {
                if (_iSel1.sortOrder < _iSel2.sortOrder) {
                    return -1;
                }
                if (_iSel2.sortOrder < _iSel1.sortOrder) {
                    return 1;
                }
            }
            return 0;
        }
    }
}
