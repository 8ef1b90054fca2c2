/*
 * Gives the note's text through a UIInput, and blocks editing by turning off the input's collider.
 */
using UnityEngine;

public class NoteField : MonoBehaviour {
	public UIInput Input;
	
	public string text{
		get{ return Input.text; }
		set{ Input.text = value; }
	}
	
	public void SetEdittable(bool canEdit){
		Input.collider.enabled = canEdit;
	}
}
