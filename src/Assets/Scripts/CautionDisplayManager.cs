using UnityEngine;

/// <summary>
/// The HUD's caution signs, one per kind of tip (low power, damaged rover...), shown while the problem lasts.
/// </summary>
public class CautionDisplayManager : MonoBehaviour
{
	// Indexed by TipType.
	public GameObject[] cautionDisplays = new GameObject[0];



	// MISC METHODS ============================================================================================
	public void ShowCaution(TipType _type)
	{
		SetCautionActive(_type, true);
	}

	public void HideCaution(TipType _type)
	{
		SetCautionActive(_type, false);
	}

	public bool IsCautionShowing(TipType _type)
	{
		GameObject display = GetDisplay(_type);
		return display != null && display.activeSelf;
	}

	private void SetCautionActive(TipType _type, bool _isActive)
	{
		GameObject display = GetDisplay(_type);

		if (display != null)
		{
			display.SetActive(_isActive);
		}
	}

	private GameObject GetDisplay(TipType _type)
	{
		int index = (int)_type;
		return (index >= 0 && index < cautionDisplays.Length) ? cautionDisplays[index] : null;
	}
}
