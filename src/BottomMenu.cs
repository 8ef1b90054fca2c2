using UnityEngine;

/// <summary>
/// The bottom menu: shows a custom message with one or two buttons.
/// </summary>
public class BottomMenu : MonoBehaviour {
	
	public static BottomMenu ins;
	
	void Awake() {
		ins = this;
	}
	
	public void ShowCustomMessage(string title, string message, string okText, string cancelText) {
		GenericDialog.ins.BringIn();
		GenericDialog.ins.SetTitle(title);
		GenericDialog.ins.SetDescriptionAndImage(message, null, !string.IsNullOrEmpty(cancelText));
		GenericDialog.ins.SetBeanz(-1);
		GenericDialog.ins.SetTime(string.Empty);
		GenericDialog.ins.SetButtonText(okText, cancelText);
	}
}
