/// <summary>
/// The kinds of UIElement
/// </summary>
public enum UIElementType
{
	Invalid,
	Label,
	Button,
	TextField,
	ScrollBar,
	Animation,
	Slider,
	Texture,
}
