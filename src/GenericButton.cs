/*
 * A UIButton that also exposes its label and background sprite, which Entry uses for the label
 * text.
 */
using UnityEngine;

public class GenericButton: UIButton{
	public UILabel Label;
	public UISprite Background;
}
