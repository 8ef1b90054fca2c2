/*
 * Edits the glucose reading through a numeric UIInput. The text is kept to at most four characters
 * of digits, with one decimal point that cannot come first. The text color is refreshed from
 * Log.GetColorForGlucoseVal on each accepted keystroke and each time Value is set. On submit or
 * deselect the text is normalised by a parse and reformat. During a tutorial, the first selection
 * moves the field back on z and advances the tutorial.
 */
using System;
using System.Globalization;
using UnityEngine;

public class GlucoseField: MonoBehaviour {
	
	const int MAX_GLUCOSE_LENGTH = 4;
	
	public UILabel Title;
	public UIStateToggleBtn BG;
	public UILabel Units;
	public UISprite Icon;
	public UIInput Input;

	private bool continuedTutorial = false;
	
	/// <summary>
	/// Setting also recolors the text, so assigning Value to itself refreshes the color.
	/// </summary>
	public string Value{
		set{
			Input.text = value;
			UpdateGlucoseColor();
		}
		get {
			return Input.text;
		}
	}
	
	void Start(){
		Title.text = LDB.Text("Glucose");
		Units.text = LDB.Text("GlucoseUnits");
		Input.caratChar = string.Empty;
		Input.validator += Validator;
		Input.onSubmit += OnSubmitted;
		UIEventListener.Get(Input.gameObject).onSelect += OnSelected;
		Input.type = UIInput.KeyboardType.NumbersAndPunctuation;
	}

	public void SetEdittable(bool canEdit){
		Input.collider.enabled = canEdit;
		// BG states are 0 for read-only, 1 for editable and 2 for selected, as set in OnSelected.
		BG.SetState( canEdit ? 1 : 0 );
	}
	
	/// <summary>
	/// Empty or unparsable text shows the invalid entry dialog and returns false.
	/// </summary>
	public bool IsValid(){
		float val;
		if(Value == string.Empty || 
			! float.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out val) ){
			
			MenuManager.Ins.ShowMessage(LDB.Text("InvalidEntryDialogTitle"), LDB.Text("InvalidEntryDialogText"));
			return false;
		}
		return true;	
	}
	
	/// <summary>
	/// text is the input before ch is added, and returning '\0' rejects ch. For example, '12' plus
	/// '.' gives '12.', but '.' into empty text or a second '.' is refused. The color is checked on
	/// text plus ch, the text as it will be once accepted.
	/// </summary>
	char Validator(string text, char ch){
		bool keepChar = text.Length < MAX_GLUCOSE_LENGTH &&
			( (ch >= '0' && ch <= '9') || (ch == '.' && !text.Contains(".") && text.Length > 0) );
			
		if(!keepChar) return '\0';
		
		
		string validatingText = text + ch;
		UpdateGlucoseColor(validatingText);
		
		return ch;
	}
	
	void OnSelected(GameObject go, bool isSelected){
		Value = Value; //this will update the color of the glucose based on range
		
		BG.SetState( isSelected ? 2 : 1 );
		
		if(!isSelected) 
			FormatGlucoseText();

		if (TutorialSystem.ins.isActive && !continuedTutorial){
			// Moves the field back by the 100 units Entry.BringIn pulled it forward.
			// continuedTutorial makes this and the tutorial step happen only once.
			transform.localPosition += new Vector3(0f, 0f, 100f);
			continuedTutorial = true;
			TutorialSystem.ins.Continue();
		}
	}
	
	void OnSubmitted(string text){
		FormatGlucoseText();
		
	}
	
	/// <summary>
	/// Parses and reprints the number, so '120.0' becomes '120' and '5.50' becomes '5.5'. If
	/// parsing fails the value is 0, which is written as '0'.
	/// </summary>
	void FormatGlucoseText(){
		//remove the decimal and trailing 0s if possible
		if(Value.Length == 0){ return; }
		
		float intermediary;
		float.TryParse(Value, NumberStyles.Any, CultureInfo.InvariantCulture, out intermediary);
		Value = intermediary.ToString(CultureInfo.InvariantCulture);
	}
	
	void UpdateGlucoseColor(){
		UpdateGlucoseColor(Value);	
	}
	
	void UpdateGlucoseColor(string text){
		// Empty text leaves the previous color in place.
		if(text.Length == 0) return;
		
		Input.label.color = Log.GetColorForGlucoseVal(text, true);
	}
}
