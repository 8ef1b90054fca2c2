/*
 * Holds a description label and a time label.
 */
using UnityEngine;

public class ReadingsTime : MonoBehaviour {

	public UILabel description;
	public UILabel time;
}
