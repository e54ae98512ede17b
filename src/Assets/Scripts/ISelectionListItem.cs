/// <summary>
/// Callbacks a list item gets when it, another item, or nothing is selected.
/// </summary>
public interface ISelectionListItem
{
	void OnSelected();
	void OnDeselected();
	void OnOtherSelected();
	void OnSelectionCleared();
}
