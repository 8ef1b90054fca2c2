/*
 * Shows a pet's nest and loads its icon, hiding the icon until the image loader reports success.
 */
using UnityEngine;

public class PetWindow : MonoBehaviour {
	public UISprite	NestSprite;
	public UITexture	PetIcon;
	
	public PetWindow()
	{}
	
	string lastID = string.Empty;
	
	public void SetStatus(bool unlocked, string id)
	{
		show();
		
		// The icon is reloaded only when the ID changes, so repeated redraws of the same pet skip
		// the loader.
		if(lastID != id)
		{
			// Hide pet icon since we are loading a new one
			PetIcon.enabled = false;
			lastID = id;
			
			// Each tile gets its own material so one loaded texture doesn't replace another
			// tile's.
			PetIcon.material = new Material(Shader.Find("UnlitAlpha"));
			MMImageLoader.instance.SetMaterial(PetIcon.material, "Icon" + id, MMImageLoader.TextureType.PETS, 128, 128, showIcon);
		}
	}
	
	/// <summary>
	/// Callback from MMImageLoader: the icon stays hidden when loading fails.
	/// </summary>
	void showIcon(bool success) {
		PetIcon.enabled = success;
	}
	
	public void Hide()
	{
		PetIcon.enabled = false;
		NestSprite.enabled = false;
	}
	
	private void show()
	{
		NestSprite.enabled = true;
	}
}
