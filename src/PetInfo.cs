using UnityEngine;

/// <summary>
/// Displays a pet's beanz harvest amount on its tile.
/// </summary>
public class PetInfo : MonoBehaviour {
	public UISprite		IconGold;
	public UILabel		TextGold;
	
	public PetInfo()
	{}
	
	public void SetInfo(int beanz)
	{
		show();
		
		TextGold.text = beanz.ToString();
	}
	
	public void Hide()
	{}
	
	private void show()
	{}
}
