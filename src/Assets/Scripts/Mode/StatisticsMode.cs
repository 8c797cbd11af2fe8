/*
 * Runs the statistics screen as one mode of the app. On Enter or Resume it aims the camera at a
 * fixed camera setting, loads three UI scenes and fills them with data for GunModel.currentGun;
 * Suspend and Exit tear those scenes down again. LoadUI and UnloadUI share the scene and button
 * fields, so UnloadUI depends on LoadUI having run first. ProcessEvent swaps between the overview
 * panel and the parts detail panel, BuildDetailUI stacks generated labels for each part down the
 * detail panel, and ShowOverviewUI writes gun totals into overview labels it finds by name.
 */
using UnityEngine;

public class StatisticsMode : Mode {

  /// <summary>
  /// Camera settings entry looked up by CameraManager on both Enter and Resume.
  /// </summary>
  private const string initialCameraName = "Cam_Statistics";
  private const string initialSceneName = "Statistics_Scene";
  /// <summary>
  /// These scene names are used both to load and to unload, so each unload must use the same name
  /// as its load.
  /// </summary>
  private const string overviewSceneName = "Statistics_Overview_PanelScene";
  private const string partsDetailSceneName = "Statistics_PartsDetail_PanelScene";

  /// <summary>
  /// Assigned by LoadUI and null before it runs; UnloadUI and ProcessEvent dereference them without
  /// checks.
  /// </summary>
  UIScene statScene;
  UIScene partsDetailScene;
  UIScene overviewScene;

  /// <summary>
  /// Found by element name in LoadUI; if either name is absent from the scene, the field stays null
  /// and the SetToggleState calls throw.
  /// </summary>
  UIButton overviewButton;
  UIButton partdetailButton;

  /// <summary>
  /// Applied to the weight label when the gun's weight string begins with "~".
  /// </summary>
  Color WarningColor = Color.red;
  /// <summary>
  /// A mid grey, about 120 of 255 in each channel.
  /// </summary>
  Color DefaultColor = new Color(0.47f, 0.47f, 0.47f);
 
  public StatisticsMode() : base( ModeType.Statistics ) {
  }

  /// <summary>
  /// The camera target is set before snapping, and the UI is loaded before the state becomes
  /// Active. The touch setup of (1, 0) is reversed to (0, 1) by Suspend and Exit.
  /// </summary>
  public override void Enter() {
    base.Enter();
    Debug.Log( "[StatisticsMode] Enter()" );
    CameraManager.SetTargetFromCameraSettings( initialCameraName );
    CameraManager.StaticMode();
    CameraManager.SnapToTarget( false );
    LoadUI();
    state = ModeState.Active;
    InputManager.SetupTouch(1.0f, 0.0f);
  }

  public override void Suspend( ModeType _nextModeType ) {
    Debug.Log( "[StatisticsMode] Suspend()" );
    // Unloading here means Resume must rebuild every panel from the current gun through LoadUI.
    UnloadUI();
    state = ModeState.Suspended;
    InputManager.SetupTouch(0.0f, 1.0f);
  }

  public override void Resume( ModeType _previousModeType ) {
    Debug.Log( "[StatisticsMode] Resume()" );
    CameraManager.SetTargetFromCameraSettings( initialCameraName );
    CameraManager.StaticMode();
    CameraManager.SnapToTarget( false );
    LoadUI();
    state = ModeState.Active;
  }

  public override void Exit() {
    base.Exit();
    Debug.Log( "[StatisticsMode] Exit()" );
    // Setting Exitting before unloading makes CanExit return false from this point on.
    state = ModeState.Exitting;
    UnloadUI();
    InputManager.SetupTouch(0.0f, 1.0f);
  }

  /// <summary>
  /// Exit is allowed only while Active, so a suspended or already exiting mode refuses it.
  /// </summary>
  public override bool CanExit() {
    Debug.Log( "[StatisticsMode] CanExit()" );
    return state == ModeState.Active;
  }

  /// <summary>
  /// The order matters: the buttons must be found before their toggles are set, and the detail
  /// scene is built before it is hidden, so its generated labels and scroll bounds exist from the
  /// start.
  /// </summary>
  protected override void LoadUI() {
    // Load up the initial scene.
    statScene = UIManager.LoadScene( initialSceneName, false, false );

    // find the buttons 
    foreach (SceneElementInformation sei in statScene.elements) {
      UIElement element = sei.element;
      if (element.name == "Statistics_But_Overview") {
        overviewButton = (UIButton) element;
        // Both buttons run in toggle mode with Toggle_CanOff cleared, and ProcessEvent turns the
        // other one off.
        overviewButton.Toggle_Button = true;
        overviewButton.Toggle_CanOff = false;
      } else if (element.name == "Statistics_But_PartDetail") {
        partdetailButton = (UIButton) element;
        partdetailButton.Toggle_Button = true;
        partdetailButton.Toggle_CanOff = false;
      }
    }

    partsDetailScene = UIManager.LoadScene( partsDetailSceneName, false, false );
    // Only slot 0 is built, so the generated element names all end in "SA".
    BuildDetailUI( GunModel.currentGun, 0);
    partsDetailScene.hidden = true;

    overviewScene = UIManager.LoadScene( overviewSceneName, false, false );
    overviewScene.hidden = false;

    // Lights the overview button to match the overview panel, which starts visible.
    overviewButton.SetToggleState(true);
    ShowOverviewUI(GunModel.currentGun, 0);
  }

  protected override void UnloadUI() {
    overviewButton.SetToggleState(false);
    partdetailButton.SetToggleState(false);

    UIManager.UnloadScene( initialSceneName );
    UIManager.UnloadScene( overviewSceneName );

    // BuildDetailUI added its labels with AddTemporaryElement, so they are cleared before the
    // detail scene is unloaded.
    partsDetailScene.ClearTemporaryElements();
    UIManager.UnloadScene( partsDetailSceneName );
  }


  /// <summary>
  /// Returns true when the event is handled here and false for any other event. Only _event picks
  /// the branch.
  /// </summary>
  public override bool ProcessEvent( string _event, string _value, string _value2 ) {

    Debug.Log( "[StatisticsMode] ProcessEvent: " + _event + " Data:" + _value );

    switch (_event) {
    case "OverviewPressed":
      overviewScene.hidden = false;
      partsDetailScene.hidden = true;
      // The other button is switched off explicitly, so only the button for the visible panel
      // stays lit.
      partdetailButton.SetToggleState(false);
      
      return true;
    case "PartDetailPressed":
      overviewScene.hidden = true;
      partsDetailScene.hidden = false;
      overviewButton.SetToggleState(false);
      return true;
    default:
      return false;
    }
  }

  /// <summary>
  /// For each part that is not a scratch part, puts a category title in the title column and,
  /// beside it, a stack of rows: the display name, then MSRP, weight, manufacturer and each shown
  /// metadata entry, followed by a half-line gap. A part with two shown metadata entries therefore
  /// takes 6 rows plus 0.5, or 6.5 line heights. The title shares the row of the name.
  /// </summary>
  private void BuildDetailUI(GunModel gun, int slotNumber) {
   
    // Generated names are this prefix plus part or category text plus a suffix of "SA" or "SB" for
    // the slot.
    string tempName = "Det_" ;
    UIElement titleElement, partElement;
    string part = " ";

    if (slotNumber == 0) {
      part = "SA";
      titleElement = partsDetailScene.GetUIElement("Det_TitleA");
      partElement = partsDetailScene.GetUIElement("Det_PartA");
    } else {
      part = "SB";
      titleElement = partsDetailScene.GetUIElement("Det_TitleB");
      partElement = partsDetailScene.GetUIElement("Det_PartB");
    }

    float ySpot, lineHeight;
    // Converts the template's pixel line height to a fraction of the screen, so 27 px on a 1080 px
    // screen gives 0.025. ySpot is measured in the same units.
    lineHeight = partElement.style.lineHeight/UIManager.screenHeight;
    ySpot = 0;
    for (int partIndex = 0; partIndex < gun.parts.Count; partIndex++) {

      // Scratch parts get no rows and do not move ySpot.
      if (gun.parts[partIndex].isScratchPart) continue;
       
     
      // The title label takes x, width and style from the Det_Title template, so it lines up with
      // that column.
      UIElement labelTemp = UIElement.Create(UIElementType.Label, tempName + gun.parts[partIndex].name +part, titleElement.boundingBox.x , ySpot, titleElement.boundingBox.width, lineHeight, UIManager.FindAnchor("UpperLeft"));
      labelTemp.dynamicText = true;
      labelTemp.hasText = true;
      labelTemp.style = titleElement.style;
      labelTemp.SetDynamicText(gun.parts[partIndex].partInfo.category.name);
      partsDetailScene.AddTemporaryElement(labelTemp);
      labelTemp.Initialize();
      
      UIElement labelNameTemp = UIElement.Create(UIElementType.Label, tempName + gun.parts[partIndex].partInfo.category.name + "name" +part, partElement.boundingBox.x, ySpot, partElement.boundingBox.width, lineHeight, UIManager.FindAnchor("UpperLeft"));
      labelNameTemp.dynamicText = true;
      labelNameTemp.hasText = true;
      labelNameTemp.style = partElement.style;
      
      labelNameTemp.SetDynamicText(gun.parts[partIndex].partInfo.displayName);

      // Advanced only after the name, so the title and the name share one row and MSRP starts on
      // the next.
      ySpot += lineHeight;
      partsDetailScene.AddTemporaryElement(labelNameTemp);
      labelNameTemp.Initialize();


      UIElement labelMSRP = UIElement.Create(UIElementType.Label, tempName + gun.parts[partIndex].partInfo.category.name + "price"+ part, partElement.boundingBox.x, ySpot, partElement.boundingBox.width, lineHeight, UIManager.FindAnchor("UpperLeft"));
      labelMSRP.dynamicText = true;
      labelMSRP.hasText = true;
      labelMSRP.style = partElement.style;
      labelMSRP.SetDynamicText("MSRP: " + gun.parts[partIndex].partInfo.MSRPDisplay);

      ySpot += lineHeight;
      partsDetailScene.AddTemporaryElement(labelMSRP);
      labelMSRP.Initialize();


      UIElement labelWeight= UIElement.Create(UIElementType.Label, tempName + gun.parts[partIndex].partInfo.category.name + "weight"+ part, partElement.boundingBox.x, ySpot, partElement.boundingBox.width, lineHeight, UIManager.FindAnchor("UpperLeft"));
      labelWeight.dynamicText = true;
      labelWeight.hasText = true;
      labelWeight.style = partElement.style;
      labelWeight.SetDynamicText("Weight: " + gun.parts[partIndex].partInfo.weight.ToString() + " oz");
      ySpot += lineHeight;
      partsDetailScene.AddTemporaryElement(labelWeight);
      labelWeight.Initialize();


      UIElement labelMfr = UIElement.Create(UIElementType.Label, tempName + gun.parts[partIndex].partInfo.category.name +"mfr"+ part, partElement.boundingBox.x, ySpot, partElement.boundingBox.width, lineHeight, UIManager.FindAnchor("UpperLeft"));
      labelMfr.dynamicText = true;
      labelMfr.hasText = true;
      labelMfr.style = partElement.style;
      // A part with no manufacturer shows "MFR: N/A" instead.
      if (gun.parts[partIndex].partInfo.manufacturer == null) {
        labelMfr.SetDynamicText("MFR: N/A");
      } else {
        labelMfr.SetDynamicText("MFR: " + gun.parts[partIndex].partInfo.manufacturer.name);
      }
  
      ySpot += lineHeight;
      partsDetailScene.AddTemporaryElement(labelMfr);
      labelMfr.Initialize();

      foreach (CategoryMetadata metadata in gun.parts[partIndex].partInfo.category.relevantMetadata) {
        // Metadata with a negative displayOrder is left out and takes no row.
        if (metadata.displayOrder < 0) continue;
        UIElement metadataElement = UIElement.Create(
                               UIElementType.Label,
                               tempName + gun.parts[partIndex].partInfo.category.name + metadata + part,
                               partElement.boundingBox.x,
                               ySpot,
                               partElement.boundingBox.width,
                               lineHeight,
                               UIManager.FindAnchor("UpperLeft")
                               );
        metadataElement.dynamicText = true;
        metadataElement.hasText = true;
        metadataElement.style = partElement.style;

        string metadataValue = gun.parts[partIndex].partInfo.GetMetadataValue(metadata.name); 
                                                                              
        // A missing metadata value shows as N/A, and the row is still kept.
        if (metadataValue != null) {
          metadataElement.SetDynamicText(metadata.displayName + ": " + metadataValue);
        } else { 
          metadataElement.SetDynamicText(metadata.displayName + ": N/A");
        }
        ySpot += lineHeight;

        partsDetailScene.AddTemporaryElement(metadataElement);
        metadataElement.Initialize();
      }
      // Adds a half-line gap between parts.
      ySpot += lineHeight/2;
    }
               

    // The "Line" element is stretched to the full stacked height; the check skips it when the
    // lookup finds nothing. The scroll view bounds are then recalculated from the new content.
    UIElement pbarL = partsDetailScene.GetUIElement("Line");
    if (pbarL) {
      pbarL.boundingBox.height = ySpot;
      pbarL.Initialize();
    }

    ((UIScrollViewScene)partsDetailScene).CalculateViewBoundingBox();
  }

  /// <summary>
  /// Visits only elements that are both text and dynamic text, matching names built as
  /// "Statistics_OV_" plus a field plus "SlotA" or "SlotB". For slot 0, the element
  /// "Statistics_OV_RifleLengthSlotA" would get text such as "34.25 inches".
  /// </summary>
  private void ShowOverviewUI(GunModel gun, int slotNumber) {
    
    string partNumber = " ";
    if (slotNumber == 0) {
      partNumber= "SlotA";
    } else {
      partNumber = "SlotB";
    }
    string overViewString = "Statistics_OV_";

    foreach ( SceneElementInformation sei in overviewScene.elements ) {
      UIElement element = sei.element;
      if (element.hasText && element.dynamicText ) {
        if (element.name.Equals((overViewString + "RifleLength" + partNumber))) {
          element.SetDynamicText(gun.GetOverallLength().ToString("0.00") + " inches");
        } else if (element.name.Equals((overViewString + "RifleWeight" + partNumber))) {
          string gunWeightString = gun.GetWeightString();
          // A weight string that starts with "~" turns the label red, and any other string resets
          // it to the grey.
          if (gunWeightString.StartsWith("~")) {
            element.style.normal.textColor = WarningColor;
          } else {
            element.style.normal.textColor = DefaultColor; 
          }
          element.SetDynamicText(gunWeightString);
        } else if (element.name.Equals((overViewString + "RifleCost" + partNumber))) {
          // The "$0.00" format turns 1234.5 into "$1234.50".
          element.SetDynamicText(gun.gunTotalMSRP.ToString("$0.00"));
        } else if (element.name.Equals((overViewString + "LengthOfPull" + partNumber))) {
          element.SetDynamicText(gun.GetLenghtOfPull().ToString("0.00") + " inches");
        } else if (element.name.Equals((overViewString + "NFA" + partNumber))) {
          element.SetDynamicText("???");
        } else if (element.name.Equals((overViewString + "CalLegal" + partNumber))) {
            element.SetDynamicText("???");
        } else if (element.name.Equals((overViewString + "Compliant" + partNumber))) {
          // Shows the count returned by CountMetadata for "CompliantParts".
          element.SetDynamicText("" + gun.CountMetadata("CompliantParts"));
        }

      }
    }
    // Makes the overview visible whenever it is refreshed.
    overviewScene.hidden = false;
  }
}
