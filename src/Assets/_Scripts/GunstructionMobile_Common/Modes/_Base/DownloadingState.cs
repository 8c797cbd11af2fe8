/// <summary>
/// What a mode or information class is downloading
/// </summary>
public enum DownloadingState
{
  Idle,
  XmlData,
  ImageData,
  ModelData,
  HeroModelData,
  Finished,
  Failed,
}
