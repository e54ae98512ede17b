/// <summary>
/// The four grid steps a path can take.
/// </summary>
public enum Direction
{
	RIGHT,
	TOP,
	LEFT,
	BOTTOM
}
