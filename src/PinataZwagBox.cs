using UnityEngine;

/// <summary>
/// The box above the pinata shelf that shows the selected pinata's price.
/// </summary>
public class PinataZwagBox : MonoBehaviour {
	
	public UILabel PriceText;
	
	public void Show(string price) {
		gameObject.SetActiveRecursively(true);
		PriceText.text = price;
	}
	
	public void Hide() {
		gameObject.SetActiveRecursively(false);
	}
}
