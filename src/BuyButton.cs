/*
 * Drives one pet tile's action button, switching its label and bean icon between a price to buy,
 * an equip prompt and an un-equip prompt.
 */
using UnityEngine;

public class BuyButton : MonoBehaviour {
	public BuyButton()
	{}
	
	public enum BuyButtonStatus {
		LOCKED,
		UNLOCKED,
		EQUIPPED
	}
	
	public UILabel ButtonText;
	public UIStateToggleBtn BeanzIcon;
	public UIButton Button;
	
	/// <summary>
	/// show() first re-enables everything, so a button hidden by Hide() comes back. The switch then
	/// decides the icon: only LOCKED keeps it and shows the price. The price defaults to 0 and is
	/// ignored by the other two states.
	/// </summary>
	public void SetStatus(BuyButtonStatus status, int price=0)
	{
		show();
		
		switch(status)
		{
		case BuyButtonStatus.LOCKED:
			ButtonText.text = price.ToString();
			BeanzIcon.SetVisible(true);
			break;
		case BuyButtonStatus.UNLOCKED:
			ButtonText.text = "Equip!";
			BeanzIcon.SetVisible(false);
			break;
		case BuyButtonStatus.EQUIPPED:
			ButtonText.text = "Un-Equip!";
			BeanzIcon.SetVisible(false);
			break;
		}
	}
	
	public void Hide()
	{
		ButtonText.enabled = false;
		Button.gameObject.SetActiveRecursively(false);
		BeanzIcon.SetVisible(false);
	}
	
	private void show()
	{
		ButtonText.enabled = true;
		Button.gameObject.SetActiveRecursively(true);
		BeanzIcon.SetVisible(true);
	}
}
