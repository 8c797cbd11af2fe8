/// <summary>
/// Every mode the ModeManager can create
/// </summary>
public enum ModeType
{
  MainMenu,
  MainerMenu,
  ModelViewer,
  Explode,
  PartSelect,
  PartInfo,
  BundleSelect,
  BundleInfo,
  AccessoriesManager,
  AccessoriesPartSelect,
  Paint,
  Statistics,
  VendorSelect,
  ModularPart,
  Animation,
  AimDownSight,
  Backpack,
  PhotoMode,
  NewPartsMode,
}
