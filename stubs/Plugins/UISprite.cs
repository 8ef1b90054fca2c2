// Stand-in for NGUI 2.x UISprite: a widget showing a named sprite of an atlas (the name is kept). As in
// NGUI, a sprite without a material of its own has its atlas's material: here one blank material that
// every sprite shares.
using UnityEngine;

public class UISprite : UIWidget {
	static Material atlasMaterial;

	public string spriteName = "";

	public override Material material {
		get {
			Material mat = base.material;
			if (mat != null) return mat;
			if (atlasMaterial == null) atlasMaterial = new Material(Shader.Find("Unlit/Transparent Colored"));
			return atlasMaterial;
		}
		set { base.material = value; }
	}
}
