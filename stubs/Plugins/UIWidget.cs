// Stand-in for NGUI 2.x UIWidget (base of UILabel, UISprite, UITexture): colour, pivot and material
// are kept as state; nothing is drawn, so MakePixelPerfect has no size to take.
using UnityEngine;

public class UIWidget : MonoBehaviour {
	public enum Pivot {
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	public Color color = new Color(1f, 1f, 1f, 1f);
	public Pivot pivot = Pivot.Center;

	[SerializeField] Material mMat;

	public virtual Material material {
		get { return mMat; }
		set { mMat = value; }
	}

	// NGUI scales the widget to its texture's pixel size; without a renderer there is nothing to fit.
	public virtual void MakePixelPerfect() {}
}
