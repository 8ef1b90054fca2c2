// Stand-in for NGUI 2.x UIInput: a text field. OnSelect(true) selects it, OnInput passes typed
// characters through the validator ("\b" deletes, "\n"/"\r" submits: onSubmit, then it is no longer
// selected), OnSelect(false) deselects it. Its label shows the text (with the caret while selected),
// or the label's first text when the field is empty, as NGUI does.
using UnityEngine;

public class UIInput : MonoBehaviour {
	public enum KeyboardType {
		Default = 0,
		NumbersAndPunctuation = 2,
	}

	public delegate char Validator(string currentText, char nextChar);
	public delegate void OnSubmit(string inputString);

	public UILabel label;
	public string caratChar = "|";
	public KeyboardType type = KeyboardType.Default;
	public Validator validator;
	public OnSubmit onSubmit;

	string mText = "";
	string mDefaultText = "";
	bool mDoInit = true;
	bool mSelected;

	void Init() {
		if (!mDoInit) return;
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null) mDefaultText = label.text;
	}

	public string text {
		get {
			Init();
			return mText;
		}
		set {
			Init();
			mText = value ?? "";
			UpdateLabel();
		}
	}

	public bool selected {
		get { return mSelected; }
		set { if (value != mSelected) gameObject.SendMessage("OnSelect", value, SendMessageOptions.DontRequireReceiver); }
	}

	void UpdateLabel() {
		if (label == null) return;
		if (mSelected) label.text = mText + caratChar;
		else label.text = string.IsNullOrEmpty(mText) ? mDefaultText : mText;
	}

	void OnSelect(bool isSelected) {
		Init();
		if (!enabled) return;
		mSelected = isSelected;
		UpdateLabel();
	}

	void OnInput(string input) {
		Init();
		if (!mSelected || !enabled) return;
		foreach (char ch in input) {
			char c = ch;
			if (c == '\b') {
				if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			} else if (c == '\r' || c == '\n') {
				if (onSubmit != null) onSubmit(mText);
				mSelected = false;
				UpdateLabel();
				return;
			} else if (c >= ' ') {
				if (validator != null) c = validator(mText, c);
				if (c == 0) continue;
				mText += c;
			}
		}
		UpdateLabel();
	}
}
