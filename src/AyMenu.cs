/*
 * Tracks whether a menu of one type is open, flipping that state on each toggle and logging the
 * change.
 */
using UnityEngine;

public class AyMenu : MonoBehaviour
{
	public MenuType type;

	private bool isOpen = false;

	public enum MenuType
	{
		DEBUG,
		ADMIN
	}

	public void ToggleMenu()
	{
		if (isOpen)
		{
			CloseMenu();
		}
		else
		{
			OpenMenu();
		}
	}

	private void OpenMenu()
	{
		AyLog.Log("Open " + type + " menu");
		isOpen = true;
	}

	private void CloseMenu()
	{
		AyLog.Log("Close " + type + " menu");
		isOpen = false;
	}
}
