using UnityEngine;
using System.Collections.Generic;

public class DebugMenu : MonoBehaviour
{

	public List<AyMenu> menus = new List<AyMenu>();
	int lastTouchCount;	//a menu toggles once as its fingers land, not every frame they stay

	void Update()
	{
		// Going from three to four fingers fires debug, then admin; four landing at once fires
		// admin only.
		if (Input.touchCount == 3 && lastTouchCount < 3)
		{
			CallMenu(AyMenu.MenuType.DEBUG);
		}
		else if (Input.touchCount == 4 && lastTouchCount < 4)
		{
			CallMenu(AyMenu.MenuType.ADMIN);
		}
		lastTouchCount = Input.touchCount;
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
