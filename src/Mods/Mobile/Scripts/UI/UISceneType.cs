/// <summary>
/// The kinds of UIScene
/// </summary>
public enum UISceneType
{
	Invalid,
	Normal,
	ScrollView,
	ImageSelect,
	PartList,
	DropDown,
	FilterScene,
	LoadScene,
	SaveScene,
}
