using UnityEngine;
using System.Collections.Generic;

public class DebugMenu : MonoBehaviour
{

	public List<AyMenu> menus = new List<AyMenu>();

	void Update()
	{
		if (Input.touchCount == 3)
		{
			CallMenu(AyMenu.MenuType.DEBUG);
		}
		else if (Input.touchCount == 4)
		{
			CallMenu(AyMenu.MenuType.ADMIN);
		}
	}

	public void CallMenu(AyMenu.MenuType type)
	{
		foreach (AyMenu menu in menus)
		{
			if (menu.type == type)
			{
				menu.ToggleMenu();
			}
		}
	}
}
