/*
 * Shows Dt in Input in a fixed invariant-culture format, parses submitted text back into Dt, then
 * rewrites the field from Dt.
 */
using System;
using System.Globalization;
using UnityEngine;

public class TimeField : MonoBehaviour {
	const string FORMAT = "MMM d, yyyy h:mm tt";
	
	public UIInput Input;
	
	public DateTime Dt { get; private set; }
	
	void Start(){
		Input.onSubmit += OnSubmitted;
	}
	
	public void SetTime(DateTime dt){
		Dt = dt;
		Input.text = dt.ToString(FORMAT, CultureInfo.InvariantCulture);
	}
	
	public void SetEdittable(bool canEdit){
		Input.collider.enabled = canEdit;
	}
	
	//a typed time keeps the day; a typed date and time replaces both
	void OnSubmitted(string text){
		DateTime typed;
		if(DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out typed)){
			// With NoCurrentDateDefault, a bare time gets the MinValue date, so only its time of
			// day replaces the old one.
			Dt = typed.Date == DateTime.MinValue.Date ? Dt.Date + typed.TimeOfDay : typed;
		}
		SetTime(Dt);
	}
}
