using UnityEngine;

/// <summary>
/// The main menu (key "MenuOptions"). During the tutorial a dim covers it and only one button is lifted above the dim.
/// </summary>
public class MenuOptionsController : SelectableGroup, ITweenableGroup
{
	[SerializeField] GameObject[] buttons;
	[SerializeField] GameObject dimObject;

	/// <summary>
	/// Every button is moved below the dim first, so a button lifted earlier drops back under it.
	/// For example, with buttons at 0–2 and the dim at 3, the chosen button ends at 3 and the dim
	/// at 2.
	/// </summary>
	public void EnableButton(int i)
	{
		dimObject.SetActive(true);
		foreach (var button in buttons)
			button.transform.SetAsFirstSibling();
		//the chosen button goes above the dim
		buttons[i].transform.SetSiblingIndex(dimObject.transform.GetSiblingIndex());
	}

	public void DisableDim()
	{
		dimObject.SetActive(false);
	}
}
