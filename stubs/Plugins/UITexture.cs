// Stand-in for NGUI 2.x UITexture: a widget showing a texture through its own material. As in NGUI,
// setting the texture or shader on a texture widget without a material makes one.
using UnityEngine;

public class UITexture : UIWidget {
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

	[SerializeField] Shader mShader;

	public Shader shader {
		get {
			if (material != null) return material.shader;
			if (mShader == null) mShader = Shader.Find("Unlit/Transparent Colored");
			return mShader;
		}
		set {
			mShader = value;
			if (material != null) material.shader = value;
			else material = new Material(value);
		}
	}

	public Texture mainTexture {
		get { return material != null ? material.mainTexture : null; }
		set {
			if (material == null) material = new Material(shader);
			material.mainTexture = value;
		}
	}
}
