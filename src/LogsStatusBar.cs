/*
 * Only holds references to the left and right button objects.
 */
using UnityEngine;

public class LogsStatusBar : MonoBehaviour {
	public GameObject LeftButton;
	public GameObject RightButton;
}
